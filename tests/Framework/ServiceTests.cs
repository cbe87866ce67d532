/*
 * Tests how a block's ProcessRequest finds a service by name and fits the arguments to it.
 * Services overrides Name, which is declared with [BlockService] on the abstract base, and adds
 * Keys with a params array; Hidden has no attribute. Each test gets a new web holding one Services
 * block.
 */
using System;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;
using Xunit;

namespace Tests.Framework
{
    public abstract class ServiceBase : BlockBase
    {
        public ServiceBase(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        [BlockService]
        public abstract string Name(string prefix);
    }

    [BlockId("Services")]
    public class Services : ServiceBase
    {
        public Services(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        /// <summary>
        /// This override carries no attribute, yet ProcessRequest still finds it through the base
        /// declaration.
        /// </summary>
        public override string Name(string prefix) { return prefix + "services"; }

        [BlockService]
        public string Keys(string name, params object[] keys) { return (name ?? "null") + ":" + string.Join(",", keys); }

        public string Hidden() { return "hidden"; }
    }

    public class ServiceTests
    {
        private IBlock block;

        public ServiceTests()
        {
            RuntimeBlockBroker broker = new RuntimeBlockBroker();
            broker.AddBlock<Services>();
            IBlockWeb web = new BlockWeb("services", broker);
            block = web[web.AddBlock(CID.New("Services"))];
        }

        [Fact]
        public void OverrideWithoutAttributeIsFoundByItsBaseDeclaration()
        {
            Assert.Equal("my services", block.ProcessRequest("Name", "my "));
            // A single null argument and a null argument array both reach Name as a null prefix,
            // and null + "services" is "services".
            Assert.Equal("services", block.ProcessRequest("Name", new object[] { null }));
            Assert.Equal("services", block.ProcessRequest("Name", null));
        }

        [Theory]
        [InlineData("a:", "a")]
        [InlineData("a:1", "a", 1)]
        [InlineData("a:1,b", "a", 1, "b")]
        [InlineData("null:,b", null, null, "b")]
        public void ParamsTakeFewerMoreAndNullArguments(string expected, params object[] args)
        {
            // Arguments after the first fill the params array: none gives "a:", and one or two
            // come out joined by commas.
            Assert.Equal(expected, block.ProcessRequest("Keys", args));
        }

        [Fact]
        public void ObjectArrayIsHandedOnAsTheParamsArray()
        {
            // An object[] passed last is used as the params array itself, not wrapped as one
            // element, which is what produces "a:1,b".
            Assert.Equal("a:1,b", block.ProcessRequest("Keys", "a", new object[] { 1, "b" }));
        }

        [Theory]
        [InlineData("Nope")]
        [InlineData("Hidden")]
        [InlineData("Name", "a", "b")]
        public void UnknownServiceThrows(string service, params object[] args)
        {
            // An unknown name, a method without [BlockService], and too many arguments for Name
            // all throw, and the message names the service.
            Exception e = Assert.Throws<Exception>(() => block.ProcessRequest(service, args));
            Assert.Contains("Cannot find service " + service, e.Message);
        }
    }
}
