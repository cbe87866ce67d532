/*
 * Lets a block expose chosen public methods to be called by name. ProcessRequest resolves a
 * service name and argument list to a method marked with BlockServiceAttribute, passes that method
 * and the arguments to DCRFHelper's ConvertParams, and invokes the method on the block with the
 * result. Lookups are kept in one shared synchronized Hashtable. Its key is the block type, the
 * service name and the run-time types of the arguments, so later calls of the same shape skip
 * reflection until ClearCache empties it. ExtractComponentServices lists the names of a block's
 * marked methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DCRF.Common.Interface;
using DCRF.Common.Attributes;
using System.Collections;

namespace DCRF.Common.Attributes
{
    /// <summary>
    /// Marks a method that ProcessRequest may call by name; an override inherits the mark.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public sealed class BlockServiceAttribute : Attribute
    {
        public BlockServiceAttribute()
        {
        }
    }
}

namespace DCRF.Common.Support
{
    public class ComponentHelper
    {
        /// <summary>
        /// 处理service请求.
        /// 首先根据instance和 serviceName定位到service.
        /// </summary>
        public static object ProcessRequest(IBlock instance, string serviceName, params object[] args)
        {
            if (args == null) args = new object[] { null }; // a lone null argument arrives as a null array
            // Resolution checks the cache first, so a method found once is reused for any later
            // call whose arguments have the same run-time types.
            MethodInfo method = FindServiceMethod(instance, serviceName, args);
            if (method == null)
            {
                // Thrown both when no marked method has this name and when none of them accepts
                // this many arguments.
                throw new Exception("Cannot find service " + serviceName
                    + " with specified number of arguments (" + args.Length + ")");
            }

            object[] convertedParams;
            convertedParams = DCRFHelper.GetInstance().ConvertParams(method, args);
            // The converted array, not the caller's args, is what reaches the method.
            return method.Invoke(instance, convertedParams);
        }

        public static void ClearCache()
        {
            // Empties the cache for every block type at once, so the next call of each shape
            // searches again by reflection.
            serviceCache.Clear();
        }

        private static MethodInfo FindServiceMethod(IBlock instance,
            string serviceName, object[] args)
        {
            // For a block of type Ns.Block, service Add and arguments (1, null), the key is
            // "Ns.Block|Add|System.Int32|null|". A null argument adds the word null rather than a
            // type.
            string key = instance.GetType().ToString() + "|" + serviceName + "|";
            foreach (object o in args)
            {
                key += o == null ? "null" : o.GetType().ToString();
                key += "|";
            }
            // Only a non-null entry counts as a hit; a key stored with a null method is searched
            // again.
            if (serviceCache[key] != null)
            {
                return serviceCache[key] as MethodInfo;
            }
            //否则进行查找
            MethodInfo[] methods = instance.GetType().GetMethods();
            List<MethodInfo> filteredMethods = new List<MethodInfo>();
            //首先根据参数个数过滤.
            foreach (MethodInfo m in methods)
            {
                // Passing true makes IsDefined also look at the overridden base method, which is
                // how an override keeps the mark.
                if (m.Name == serviceName && Attribute.IsDefined(m, typeof(BlockServiceAttribute), true))
                {
                    // A candidate needs exactly as many parameters as arguments, or a trailing
                    // params array that can take this many.
                    if (m.GetParameters().Length == args.Length || TakesParams(m, args.Length))
                    {
                        filteredMethods.Add(m);
                    }
                }
            }
            //然后进行方法参数匹配.
            if (filteredMethods.Count > 1)
            {
                // With several candidates, the first one in GetMethods order whose compared
                // parameters all accept their arguments wins.
                MethodInfo matched = null;
                foreach (MethodInfo m in filteredMethods)
                {
                    ParameterInfo [] ps = m.GetParameters();
                    int idx = 0;
                    int match = 0;
                    foreach(ParameterInfo p in ps)
                    {
                        if (idx == args.Length)
                            break;
                        object arg = args[idx++];
                        Type dstType = p.ParameterType;
                        // A null argument counts as matching any parameter type.
                        if(arg == null || dstType.IsAssignableFrom(arg.GetType()))
                        {
                            match++;
                        }
                    }
                    // Only the first min(parameters, arguments) positions are compared. For
                    // Run(string s) and Run(int n) called with 5, the first scores 0 and the
                    // second scores 1, which equals min(1, 1), so Run(int) is chosen.
                    if(match == Math.Min(ps.Length, args.Length))
                    {
                        matched = m;
                        break;
                    }
                }
                // The result is cached under the key even when no candidate matched.
                serviceCache[key] = matched;
                return matched;
            }
            else if (filteredMethods.Count > 0)
            {
                // A lone candidate is taken without checking the argument types.
                serviceCache[key] = filteredMethods[0];
                return filteredMethods[0];
            }
            // This failure is not cached, so the next call with the same key searches again.
            return null;
        }

        /// <summary>
        /// A params method takes one argument less than it declares, or any number more.
        /// </summary>
        private static bool TakesParams(MethodInfo m, int argCount)
        {
            ParameterInfo[] ps = m.GetParameters();
            // For Log(string fmt, params object[] rest) the declared length is 2, so 1 or more
            // arguments pass and 0 arguments fail.
            return ps.Length > 0 && argCount >= ps.Length - 1
                && Attribute.IsDefined(ps[ps.Length - 1], typeof(ParamArrayAttribute));
        }

        public static string []ExtractComponentServices(IBlock comp)
        {
            MethodInfo[] methods = comp.GetType().GetMethods();
            List<string> names = new List<string>();
            for (int i = 0; i < methods.Length; i++)
            {
                // Passing true includes marks inherited from overridden methods. The break lists a
                // method once, but each overload with the mark adds its name again.
                object[] ats = methods[i].GetCustomAttributes(true);
                foreach (object attr in ats)
                {
                    if (attr is BlockServiceAttribute)
                    {
                        names.Add(methods[i].Name);
                        break;
                    }
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// Shared by all callers on all threads; the Synchronized wrapper locks each single
        /// Hashtable operation.
        /// </summary>
        private static Hashtable serviceCache = Hashtable.Synchronized(new Hashtable());
    }
}
