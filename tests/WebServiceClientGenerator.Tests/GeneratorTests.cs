/*
 * Exercises SingleClientGenerator and WebServiceClientConfig through their public members. Covered
 * here: writing to a directory or a writer, resolving each client's xml namespace from
 * configuration, merging a method shared by several interfaces, mapping out and ref parameters
 * onto the Invoke result array, rejecting class types and skipping rewrites of unchanged files.
 * Generated text is compared only after ProgramTests.Fold collapses whitespace, so expected
 * strings use single spaces where the output may break lines. ProgramTests supplies the temp
 * directories, contract names and folding helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using WebServiceClientGenerator.Tests.Contracts;
using Xunit;

namespace WebServiceClientGenerator.Tests
{
    public class GeneratorTests
    {
        /// <summary>
        /// Renders into memory and folds the result, so it can be compared directly with a file
        /// read through ProgramTests.Code.
        /// </summary>
        static string Generate(SingleClientGenerator generator)
        {
            StringWriter writer = new StringWriter();
            generator.Generate(writer);
            return ProgramTests.Fold(writer.ToString());
        }

        [Fact]
        public void SingleClientGeneratorWritesToDirectoryAndWriter()
        {
            string dir = ProgramTests.TempDir();
            SingleClientGenerator generator = new SingleClientGenerator("Demo.Clients", "CalculatorClient", "http://example.com/calc", typeof(ICalculator));

            generator.Generate(dir);
            string code = ProgramTests.Code(Path.Combine(dir, "CalculatorClient.cs"));
            Assert.Contains("namespace Demo.Clients {", code);
            Assert.Contains("[global::System.Web.Services.WebServiceBindingAttribute(Namespace=\"http://example.com/calc\")] " +
                "public class CalculatorClient : global::System.Web.Services.Protocols.SoapHttpClientProtocol, global::" + ProgramTests.Contracts + "ICalculator {", code);
            // Directory output and writer output must be the same folded text.
            Assert.Equal(code, Generate(generator));

            // Renaming changes only the target path, so Named.txt must hold exactly the same code
            // as before.
            generator.FileName = "Named";
            generator.FileExtension = "txt";
            generator.Generate(dir);
            Assert.Equal(code, ProgramTests.Code(Path.Combine(dir, "Named.txt")));
        }

        [Fact]
        public void ClientXmlNamespaceRules()
        {
            // The {0} slots take the assembly-qualified ICalculator name. Group A sets no base
            // namespace and group B does. Inherited, with none anywhere, gets the default; an
            // absolute urn is kept as is; against the base, "#" and "#class-name" both end in the
            // class name and "calc" is appended after a slash.
            string xml = "<web-service xmlns=\"urn:web-service-client-configuration-1.0\">" +
                "<client-group namespace=\"A\">" +
                "<client class-name=\"Inherited\"><interface>{0}</interface></client>" +
                "<client class-name=\"Absolute\" xml-namespace=\"urn:calc:v2\"><interface>{0}</interface></client></client-group>" +
                "<client-group namespace=\"B\" xml-namespace=\"http://example.com/base\">" +
                "<client class-name=\"Hash\" xml-namespace=\"#\"><interface>{0}</interface></client>" +
                "<client class-name=\"HashClassName\" xml-namespace=\"#class-name\"><interface>{0}</interface></client>" +
                "<client class-name=\"Relative\" xml-namespace=\"calc\"><interface>{0}</interface></client></client-group>" +
                "</web-service>";
            WebServiceClientConfig config = WebServiceClientConfig.Load(XmlReader.Create(new StringReader(string.Format(xml, ProgramTests.Calculator))));

            // Flattening groups in document order lines the result up with the order of the client
            // elements.
            string[] namespaces = config.Groups.SelectMany(group => group.Classes).Select(client => client.XmlNamespace).ToArray();
            Assert.Equal(new[] {
                "http://tempuri.org/", "urn:calc:v2", "http://example.com/base/Hash",
                "http://example.com/base/HashClassName", "http://example.com/base/calc" }, namespaces);
        }

        [Fact]
        public void OneMethodPerSignatureImplementsEveryInterface()
        {
            // ICalculator gets Ping from IBase and IOther declares the same signature. The VB
            // provider is used because its Implements clause names every interface member one
            // method satisfies.
            SingleClientGenerator generator = new SingleClientGenerator("Demo", "Client", "urn:demo", typeof(ICalculator), typeof(IOther));
            generator.CodeDomProvider = new Microsoft.VisualBasic.VBCodeProvider();
            string code = Generate(generator);

            Assert.Single(Regex.Matches(code, "Function Ping"));
            Assert.Contains("Function Ping(ByVal text As String) As String Implements Global." + ProgramTests.Contracts + "IBase.Ping , Global." + ProgramTests.Contracts + "IOther.Ping", code);
        }

        [Fact]
        public void OutAndRefParametersReadBackAfterReturnValue()
        {
            // Only x and the ref argument are sent. For Split (void), result[0] fills low and
            // result[1] fills high. For Divide, result[0] is the return value, so the out value
            // rest comes from result[1].
            string code = Generate(new SingleClientGenerator("Demo", "Client", "urn:demo", typeof(IOther)));

            Assert.Contains("public virtual void Split(int x, out int low, ref int high) { " +
                "object[] result = this.Invoke(\"Split\", new object[] { x, high}); " +
                "low = ((int)(result[0])); high = ((int)(result[1])); }", code);
            Assert.Contains("public virtual int Divide(int x, out int rest) { " +
                "object[] result = this.Invoke(\"Divide\", new object[] { x}); " +
                "rest = ((int)(result[1])); return ((int)(result[0])); }", code);
        }

        [Fact]
        public void NonInterfaceTypeIsRejected()
        {
            Assert.Throws<ArgumentException>(() =>
                AbstractClientGenerator.GenerateClassCode("Client", "urn:demo", new[] { typeof(NotAnInterface) }));
        }

        [Fact]
        public void UnchangedOutputIsNotWrittenAgain()
        {
            string dir = ProgramTests.TempDir();
            string path = Path.Combine(dir, "Client.cs");
            SingleClientGenerator generator = new SingleClientGenerator("Demo", "Client", "urn:demo", typeof(ICalculator));
            generator.Generate(dir);
            string code = File.ReadAllText(path);
            // Backdating the file makes any rewrite visible through its timestamp.
            DateTime past = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(path, past);

            // Identical content must leave the file untouched.
            generator.Generate(dir);
            Assert.Equal(past, File.GetLastWriteTimeUtc(path));

            // Content that differs on disk is replaced by the generated code.
            File.WriteAllText(path, code.Replace("Client", "Klient"));
            generator.Generate(dir);
            Assert.Equal(code, File.ReadAllText(path));
        }
    }
}
