/*
 * Builds a sample component with fixed metadata, two starting property values and one event set up
 * in InitComponent, plus two services: one sums its integer arguments and one returns a constant.
 */
using System.Collections.Generic;
using DCRF.Interface.Core;
using DCRF.Interface.Primitive;
using DCRF.Interface.Helper;

namespace TestComponent
{
    public class TestComponent : ComponentBase
    {
        public override ComponentInfo ComponentInfo
        {
            get
            {
                ComponentInfo info = new ComponentInfo();
                info.ComponentHandle = new CID("TestComponent", new ComponentVersion(1, 0, 0, 0), "testProduct");
                info.FriendlyName = "test comp";
                info.Company = "samplevendor";
                info.Comments = "nothing";
                return info;
            }
        }

        public override CID[] ReferencedComponents
        {
            // Returns null rather than an empty array when there are no referenced components.
            get { return null; }
        }

        public override void InitComponent()
        {
            base.Properties["prop1"] = 67;
            base.Properties["prop2"] = "samplevendor";
            List<string> eventList = new List<string>();
            eventList.Add("ev1");
            base.InitEvents(eventList);
        }

        [ComponentService]
        public int serv1(int y, params object[] data)
        {
            int res = y;
            foreach(object dta in data)
            {
                 // Each extra argument is unboxed as int, so a boxed long or a string throws
                 // InvalidCastException; serv1(1, 2, 3) returns 6.
                 res += (int)dta;
            }
            return res;
        }

        [ComponentService]
        public int serv2()
        {
            return 4;
        }
    }
}
