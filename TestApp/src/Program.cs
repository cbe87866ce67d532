/*
 * Registers DummyBlock with a broker, adds one instance to a block web, and prints what its
 * DummyService1 request returns for 10.
 */
using System;
using DCRF.BaseComponents;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;

namespace TestApp
{
   internal class Program
   {
      private static void Main(string[] args)
      {
         var broker = new RuntimeBlockBroker();
         broker.AddBlock<DummyBlock>();

         IBlockWeb web = new BlockWeb("test", broker);
         var block = web.AddBlock(CID.New("DummyBlock"));
         var dummyBlock = web[block];

         // The unboxing cast throws if the returned object is null or not a boxed int.
         var retVal = (int)dummyBlock.ProcessRequest("DummyService1", 10);
         Console.WriteLine("DummyService1(10) = {0}", retVal);
      }
   }
}
