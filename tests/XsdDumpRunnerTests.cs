using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace dumpXsd.Tests
{
    public class XsdDumpRunnerTests
    {
        private static string run(params string[] args)
        {
            MethodInfo main = Assembly.Load("dumpXsd").EntryPoint;
            TextWriter saved = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                main.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        [Fact]
        public void NoArgumentPrintsUsageLineOnly()
        {
            Assert.Equal("Run with one XsdFileName" + Environment.NewLine, run());
        }
    }
}
