/*
 * Runs the dumpXsd program through its entry point by reflection and compares everything it prints
 * to the console with exact expected text. The run helper points Console.Out at a StringWriter
 * while Main runs. The runOnSchema helper writes inline schema text to a temporary file, runs the
 * program on that path and removes the file afterwards. Failures inside Main reach the tests
 * wrapped in TargetInvocationException.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Schema;
using Xunit;

namespace dumpXsd.Tests
{
    public class XsdDumpRunnerTests
    {
        private static string run(params string[] args)
        {
            // EntryPoint is the static Main method, so Invoke takes a null target; args is wrapped
            // in an object array so the whole string array is passed as Main's single parameter.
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
                // Restoring the saved writer in finally keeps later output off the StringWriter
                // even when Main throws.
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        private static string runOnSchema(string xsd)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xsd);
            try
            {
                // The finally block deletes the temporary file whether run returns or throws.
                return run(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NoArgumentPrintsUsageLineOnly()
        {
            // With no argument the output must be exactly this single line, so any extra printed
            // text fails the test.
            Assert.Equal("Run with one XsdFileName" + Environment.NewLine, run());
        }

        [Fact]
        public void DataSetSchemaPrintsItsTablesFieldsAndConstraints()
        {
            string[] expected =
            {
                " --- Table Customer ----",
                "  Field: Id",
                "  Field: Email",
                "  XmlSchemaKey: CustomerKey",
                "     Selector:. -Id ",
                "  XmlSchemaUnique:CustomerEmail",
                "     Selector:. -Email ",
                " --- Table Order ----",
                "  Field: OrderId",
                "  Field: CustomerId",
                "  XmlSchemaKeyref: OrderCustomer",
                "     Selector:. -CustomerId ",
                ""
            };
            // The trailing empty string makes the joined text end with a newline, which matches
            // output whose last line is written with a line terminator.
            Assert.Equal(string.Join(Environment.NewLine, expected), run("Shop.xsd"));
        }

        [Fact]
        public void SchemaWithoutDataSetRootPrintsItsTopLevelElementsAsTables()
        {
            string[] expected = { " --- Table A ----", "  Field: A1", " --- Table B ----", "  Field: B1", "  Field: B2", "" };
            Assert.Equal(string.Join(Environment.NewLine, expected), runOnSchema(
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
                "<xs:element name='A'><xs:complexType><xs:sequence><xs:element name='A1' type='xs:int'/></xs:sequence></xs:complexType></xs:element>" +
                "<xs:element name='B'><xs:complexType><xs:sequence><xs:element name='B1' type='xs:int'/><xs:element name='B2' type='xs:int'/></xs:sequence></xs:complexType></xs:element>" +
                "</xs:schema>"));

            // The top-level annotation and named simpleType yield no table lines; only element C
            // is printed.
            Assert.Equal(" --- Table C ----" + Environment.NewLine + "  Field: C1" + Environment.NewLine, runOnSchema(
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
                "<xs:annotation><xs:documentation>C</xs:documentation></xs:annotation>" +
                "<xs:simpleType name='S'><xs:restriction base='xs:int'/></xs:simpleType>" +
                "<xs:element name='C'><xs:complexType><xs:sequence><xs:element name='C1' type='S'/></xs:sequence></xs:complexType></xs:element>" +
                "</xs:schema>"));
        }

        [Fact]
        public void MissingFileAndInvalidSchemaThrow()
        {
            // Reflection wraps any exception thrown inside Main, so the real cause is checked
            // through InnerException.
            TargetInvocationException missing = Assert.Throws<TargetInvocationException>(() => run("NoSuchFile.xsd"));
            Assert.IsType<FileNotFoundException>(missing.InnerException);

            // The element refers to the type name Undeclared, which the schema never defines, and
            // this is expected to raise XmlSchemaException.
            TargetInvocationException invalid = Assert.Throws<TargetInvocationException>(() => runOnSchema(
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='A' type='Undeclared'/></xs:schema>"));
            Assert.IsType<XmlSchemaException>(invalid.InnerException);
        }
    }
}
