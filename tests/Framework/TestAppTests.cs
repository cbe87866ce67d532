/*
 * Runs the TestApp assembly's non-public static Main through reflection with an empty argument
 * array, captures the console, and checks that the trimmed output is exactly the DummyService1
 * line.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests.Framework
{
    public class TestAppTests
    {
        [Fact]
        public void MainPrintsDummyService1AnswerFor10()
        {
            MethodInfo main = Assembly.Load("TestApp").GetType("TestApp.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                main.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // The previous writer is restored in finally, even if Main throws, so later tests
                // still write to the real console.
                Console.SetOut(console);
            }
            Assert.Equal("DummyService1(10) = 20", output.ToString().Trim());
        }
    }
}
