using System;
using System.Collections.Generic;
using System.Reflection;
using DCRF.Interface.Core;
using System.Collections;

namespace DCRF.Interface.Helper
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class ComponentServiceAttribute : Attribute
    {
        public ComponentServiceAttribute()
        {
        }
    }
    public class ComponentHelper
    {
        /// <summary>
        /// 处理service请求.
        /// 首先根据instance和 serviceName定位到service.
        /// </summary>
        public static object ProcessRequest(IComponent instance, string serviceName, params object[] args)
        {
            MethodInfo method = FindServiceMethod(instance, serviceName, args);
            if (method == null)
            {
                throw new Exception("Cannot find service " + serviceName
                    + " with specified number of arguments (" + args.Length + ")");
            }

            object[] convertedParams;
            convertedParams = DCRFHelper.GetInstance().ConvertParams(method, args);
            return method.Invoke(instance, convertedParams);
        }

        public static void ClearCache()
        {
            serviceCache.Clear();
        }

        private static MethodInfo FindServiceMethod(IComponent instance,
            string serviceName, object[] args)
        {
            string key = instance.ComponentInfo.ComponentHandle.ToString() + "|" + serviceName + "|";
            foreach (object o in args)
            {
                key += o.GetType().ToString();
                key += "|";
            }
            if (serviceCache[key] != null)
            {
                return serviceCache[key] as MethodInfo;
            }
            //否则进行查找
            MethodInfo[] methods = instance.GetType().GetMethods();
            List<MethodInfo> filteredMethods = new List<MethodInfo>();
            //首先根据参数个数过滤.
            foreach (MethodInfo method in methods)
            {
                MethodInfo m = method;
                if (m.Name == serviceName)
                {
                    if (m.GetParameters().Length == args.Length)
                    {
                        filteredMethods.Add(m);
                    }
                }
            }
            //然后进行方法参数匹配.
            if (filteredMethods.Count > 1)
            {
                MethodInfo matched = null;
                foreach (MethodInfo method in filteredMethods)
                {
                    MethodInfo m = method;
                    ParameterInfo [] ps = m.GetParameters();
                    int idx = 0;
                    int match = 0;
                    foreach(ParameterInfo p in ps)
                    {
                        Type srcType = args[idx++].GetType();
                        Type dstType = p.ParameterType;
                        if(dstType.IsAssignableFrom(srcType))
                        {
                            match++;
                        }
                    }
                    if(match == args.Length)
                    {
                        matched = m;
                        break;
                    }
                }
                serviceCache[key] = matched;
                return matched;
            }
            else if (filteredMethods.Count > 0)
            {
                serviceCache[key] = filteredMethods[0];
                return filteredMethods[0];
            }
            return null;
        }

        public static string []ExtractComponentServices(IComponent comp)
        {
            MethodInfo[] methods = comp.GetType().GetMethods();
            List<string> names = new List<string>();
            for (int i = 0; i < methods.Length; i++)
            {
                object[] ats = methods[i].GetCustomAttributes(true);
                foreach (object attr in ats)
                {
                    if (attr is ComponentServiceAttribute)
                    {
                        names.Add(methods[i].Name);
                        break;
                    }
                }
            }
            return names.ToArray();
        }

        private static Hashtable serviceCache = new Hashtable();
    }
}
