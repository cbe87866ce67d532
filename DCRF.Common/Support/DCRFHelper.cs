/*
 * Helps call a component method through reflection and ties a CID to a live block. ConvertParams
 * reshapes a flat argument list to fit a method signature, packing trailing values into the final
 * array parameter. The runtime-handle pair stores a block in the CID's RuntimeHandle field and
 * reads it back, so a CID can point at its block. It is reached through one shared instance
 * created when the type is first used.
 */
using System;

using System.Collections;
using DCRF.Common.Interface;


namespace DCRF.Common.Support
{
    public class DCRFHelper
    {
        /// <summary>
        /// Created once at type initialization; the class keeps no per-call state, so every caller
        /// shares it.
        /// </summary>
        private static DCRFHelper instance = new DCRFHelper();

        public static DCRFHelper GetInstance()
        {
            return instance;
        }


        
        /// <summary>
        /// Every argument before the last parameter passes through unchanged. The tail is then
        /// fitted to the last parameter. For method(string a, int[] rest) with args ("x", 1, 2, 3),
        /// the three trailing values become int[] {1, 2, 3}. With args ("x") alone, rest gets an
        /// empty int[].
        /// </summary>
        public object[] ConvertParams(System.Reflection.MethodInfo method, params object[] args)
        {

            System.Reflection.ParameterInfo[] inputInfo = method.GetParameters();
            object lastParam = null;
            Type srcLastParamType = null;
            Type dstLastParamType = null;
            bool isLastParamArray = false;
            if (inputInfo.Length == 0)
                return new object[0];

            if (args.Length > 0)
            {
                lastParam = args[args.Length - 1];
                if (lastParam != null)
                    srcLastParamType = lastParam.GetType();
            }

            if (inputInfo.Length > 0)
            {
                dstLastParamType = inputInfo[inputInfo.Length - 1].ParameterType;
                isLastParamArray = dstLastParamType.IsArray;
                if (dstLastParamType.IsArray)
                {
                    // Array types expose a Get accessor whose return type is the element type, so
                    // this turns int[] into int for building the packed array.
                    dstLastParamType = dstLastParamType.GetMethod("Get").ReturnParameter.ParameterType;
                }
            }

            System.Collections.Generic.List<object> outParams = new System.Collections.Generic.List<object>();
            for (int i = 0; i < inputInfo.Length - 1; i++)
            {
                outParams.Add(args[i]);
            }
            if (args.Length == inputInfo.Length - 1)//last param is null
            {
                ArrayList arr = new ArrayList();
                outParams.Add(arr.ToArray(dstLastParamType));
            }
            else if (args.Length > inputInfo.Length)
            {
                // The count of values to pack: args beyond the leading parameters. For 4 args and
                // 2 parameters that is 4 - 2 + 1 = 3, starting at args[1].
                ArrayList arr = new ArrayList(args.Length - inputInfo.Length + 1);
                for (int i = 0; i < arr.Capacity; i++)
                {
                    arr.Add(args[inputInfo.Length + i - 1]);
                }
                outParams.Add(arr.ToArray(dstLastParamType));
            }
            else if (args.Length == inputInfo.Length) //in the end of the list should be added paramArray or single parameter
            {
                if (!isLastParamArray) //pass simple object
                {
                    outParams.Add(lastParam);
                }
                else
                {
                    // A null argument or one that is already an array is passed as is; a single
                    // non-array value is wrapped, so ("x", 5) gives rest = int[] {5}.
                    if (srcLastParamType == null || srcLastParamType.IsArray)
                        outParams.Add(lastParam);
                    else
                    {
                        ArrayList arr = new ArrayList(1);
                        arr.Add(lastParam);
                        outParams.Add(arr.ToArray(dstLastParamType));
                    }
                }
            }

            return outParams.ToArray();

        }

        public void SetComponentRuntimeHandle(DCRF.Common.Primitive.CID cid, IBlock comp)
        {
            cid.RuntimeHandle = comp;
        }

        public IBlock GetComponentByRuntimeHandle(DCRF.Common.Primitive.CID cid)
        {
            if (cid.RuntimeHandle == null)
                return null;
            // Anything stored that is not an IBlock yields null as well as an empty handle.
            return cid.RuntimeHandle as IBlock;

        }


    }
}
