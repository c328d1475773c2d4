/*
 * Declares the contract interfaces fed to the generator and drives its console entry point end to
 * end. Run invokes the entry point of the assembly that holds WebServiceClientConfig by reflection
 * and returns its exit code. Its overload also captures standard error by swapping Console.Error
 * for the call. Each test writes a definition into a fresh temp directory, runs the program and
 * checks the whitespace-folded output. The tests cover the default output path, language chosen by
 * extension, XSL preprocessing, exit codes 1 and 2, and loading a contract assembly from the
 * current directory.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace WebServiceClientGenerator.Tests.Contracts
{
    /// <summary>
    /// IBase and IOther share the Ping(string) signature so that merging can be tested. IOther also
    /// carries out and ref parameters, and NotAnInterface is a class for the rejection cases.
    /// </summary>
    public interface IBase { string Ping(string text); }
    public interface ICalculator : IBase { int Add(int a, int b); }
    public interface IOther { string Ping(string text); void Split(int x, out int low, ref int high); int Divide(int x, out int rest); }
    public class NotAnInterface { }
}

namespace WebServiceClientGenerator.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The trailing dot lets a type name be appended directly.
        /// </summary>
        internal const string Contracts = "WebServiceClientGenerator.Tests.Contracts.";
        /// <summary>
        /// Written in the "type, assembly" form that an interface element expects.
        /// </summary>
        internal const string Calculator = Contracts + "ICalculator, WebServiceClientGenerator.Tests";

        internal static string TempDir()
        {
            // A random name keeps tests from sharing files.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // whitespace folded, so that generated line breaks don't matter
        internal static string Fold(string code)
        {
            // Any run of spaces, tabs or line breaks becomes one space; "a\r\n    b" folds to "a
            // b".
            return Regex.Replace(code, @"\s+", " ");
        }

        internal static string Code(string path)
        {
            return Fold(File.ReadAllText(path));
        }

        static string Definition(string dir, string groups)
        {
            // Naming it clients.xml puts the default output at clients.cs in the same directory.
            string path = Path.Combine(dir, "clients.xml");
            File.WriteAllText(path, "<web-service xmlns=\"urn:web-service-client-configuration-1.0\">" + groups + "</web-service>");
            return path;
        }

        static string Group(string xmlNamespace, string interfaceName)
        {
            // Namespace and class name are fixed; only the xml-namespace and the interface vary
            // between tests.
            return "<client-group namespace=\"Demo.Clients\" xml-namespace=\"" + xmlNamespace + "\">" +
                "<client class-name=\"CalculatorClient\"><interface>" + interfaceName + "</interface></client></client-group>";
        }

        static int Run(params string[] args)
        {
            // Main receives the args array as its single parameter, and its return value is
            // unboxed as the exit code.
            return (int)typeof(WebServiceClientConfig).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        static int Run(out string stderr, params string[] args)
        {
            // Restored in finally so a throwing run does not leave later tests writing into this
            // buffer; stderr is assigned there so it is set even when Run throws.
            TextWriter old = Console.Error;
            StringWriter error = new StringWriter();
            Console.SetError(error);
            try
            {
                return Run(args);
            }
            finally
            {
                Console.SetError(old);
                stderr = error.ToString();
            }
        }

        [Fact]
        public void DefinitionGivesCSharpBesideIt()
        {
            string dir = TempDir();
            // The second group has no xml-namespace, to show it needs none.
            string definition = Definition(dir, Group("http://example.com/calc", Calculator) +
                "<client-group namespace=\"Demo.Other\"><client class-name=\"OtherClient\"><interface>" +
                Contracts + "IOther, WebServiceClientGenerator.Tests</interface></client></client-group>");

            // A definition path alone gives exit code 0 and writes clients.cs beside it.
            Assert.Equal(0, Run(definition));

            string code = Code(Path.Combine(dir, "clients.cs"));
            Assert.Contains("namespace Demo.Clients {", code);
            Assert.Contains("namespace Demo.Other {", code);
            Assert.Contains("[global::System.Web.Services.WebServiceBindingAttribute(Namespace=\"http://example.com/calc\")] " +
                "public class CalculatorClient : global::System.Web.Services.Protocols.SoapHttpClientProtocol, global::" + Contracts + "ICalculator {", code);
            Assert.Contains("public class OtherClient : global::System.Web.Services.Protocols.SoapHttpClientProtocol, global::" + Contracts + "IOther {", code);
            Assert.Contains("object[] result = this.Invoke(\"Add\", new object[] { a, b});", code);
        }

        [Fact]
        public void SourceFileNameChoosesLanguageAndExtension()
        {
            string dir = TempDir();
            string definition = Definition(dir, Group("http://example.com/calc", Calculator));

            // A .vb name selects Visual Basic, while a name with no extension gets .cs added and
            // C# output.
            Assert.Equal(0, Run(definition, Path.Combine(dir, "client.vb")));
            Assert.Contains("Implements Global." + Contracts + "ICalculator", Code(Path.Combine(dir, "client.vb")));

            Assert.Equal(0, Run(definition, Path.Combine(dir, "plain")));
            Assert.Contains("public class CalculatorClient", Code(Path.Combine(dir, "plain.cs")));
        }

        [Fact]
        public void XslTransformsDefinitionFirst()
        {
            string dir = TempDir();
            string definition = Definition(dir, Group("http://example.com/calc", Calculator));
            string xsl = Path.Combine(dir, "rename.xsl");
            // An identity transform that copies everything except class-name attributes, which
            // gain a "Renamed" prefix.
            File.WriteAllText(xsl,
                "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
                "<xsl:template match=\"@*|node()\"><xsl:copy><xsl:apply-templates select=\"@*|node()\"/></xsl:copy></xsl:template>" +
                "<xsl:template match=\"@class-name\"><xsl:attribute name=\"class-name\">Renamed<xsl:value-of select=\".\"/></xsl:attribute></xsl:template>" +
                "</xsl:stylesheet>");

            // The third argument is the stylesheet, and the renamed class proves it is applied
            // before clients are generated.
            Assert.Equal(0, Run(definition, Path.Combine(dir, "out.cs"), xsl));
            Assert.Contains("public class RenamedCalculatorClient :", Code(Path.Combine(dir, "out.cs")));
        }

        [Fact]
        public void WrongUseExitsOneAndFailedDefinitionExitsTwo()
        {
            string stderr;
            // No arguments and four arguments are both usage errors with exit code 1.
            Assert.Equal(1, Run(out stderr));
            Assert.StartsWith("Usage: WebServiceClientGenerator DefinitionFile [SourceFile] [XslFile]", stderr);
            Assert.Equal(1, Run(out stderr, "a", "b", "c", "d"));
            Assert.StartsWith("Usage:", stderr);

            string dir = TempDir();
            // A definition that loads but is invalid exits with 2: first a class instead of an
            // interface, then an empty xml-namespace.
            Assert.Equal(2, Run(out stderr, Definition(dir, Group("http://example.com/calc", Contracts + "NotAnInterface, WebServiceClientGenerator.Tests"))));
            Assert.Contains("Loaded non-interface type", stderr);
            Assert.Equal(2, Run(out stderr, Definition(dir, Group("", Calculator))));
            Assert.Contains("xml-namespace must not be empty", stderr);
        }

        [Fact]
        public void InterfaceAssemblyLoadsFromCurrentDirectory()
        {
            string dir = TempDir();
            // Compiles a contract assembly at run time into the temp directory; the definition
            // names it only by its simple assembly name.
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = Path.Combine(dir, "CurrentDirContracts.dll");
            CompilerResults compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "namespace CurrentDir { public interface IGreeter { string Greet(string name); } }");
            Assert.Empty(compiled.Errors);
            string definition = Definition(dir, Group("http://example.com/greet", "CurrentDir.IGreeter, CurrentDirContracts"));

            string old = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so it is pointed at dir only for the run and
            // is restored in finally.
            Directory.SetCurrentDirectory(dir);
            try
            {
                Assert.Equal(0, Run(definition));
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
            }
            Assert.Contains("this.Invoke(\"Greet\", new object[] { name});", Code(Path.Combine(dir, "clients.cs")));
        }
    }
}
