/*
 * Command-line entry point that loads a client definition XML, optionally transformed by an XSLT
 * file first, builds a MultiClientGenerator from it, chooses the code provider and output path,
 * and generates source. When no source path is given, one is derived from the definition file
 * name. A custom assembly resolver loads dependency DLLs from the working directory. Exit codes
 * are 0 on success, 1 for a wrong argument count and 2 for any exception, whose message and stack
 * trace go to standard error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;

namespace WebServiceClientGenerator
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                // One to three arguments are accepted; the XSL file is the third, so a source file
                // must be given before an XSL file can be.
                if(args.Length <1 || args.Length >3)
                {
                    Usage();
                    return 1;
                }
                AppDomain currentDomain = AppDomain.CurrentDomain;
                // The handler is registered before the config is loaded so that interface types
                // named in the definition can be resolved from DLLs in the working directory.
                currentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);

                string definitionFile = args[0];

                // load the client definition XML
                WebServiceClientConfig config = args.Length == 3
                        ? WebServiceClientConfig.Load(Program.Transform(definitionFile, args[2]))
                        : WebServiceClientConfig.Load(definitionFile);

                MultiClientGenerator generator = new MultiClientGenerator(config);

                string targetSource;
                if (args.Length > 1)
                {
                    targetSource = args[1];
                    string extension = Path.GetExtension(targetSource);
                    // Only a .vb extension swaps in the Visual Basic provider; any other extension
                    // keeps the generator's current provider, and the given path is used
                    // unchanged.
                    switch (extension)
                    {
                        case ".vb":
                            generator.CodeDomProvider = new Microsoft.VisualBasic.VBCodeProvider();
                            break;
                    }
                }
                else
                {
                    // figure out the generated source file name
                    targetSource = DeriveSourceFile(definitionFile, generator.CodeDomProvider.FileExtension);
                }

                // generate output per generator and config settings
                generator.Generate(targetSource);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(e.StackTrace);
                return 2;
            }
        }

        static Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string loadDll = args.Name;
            // Only the simple name before the first comma of the full assembly name is kept, e.g.
            // "Foo, Version=..., Culture=neutral" becomes "Foo", which then loads ./Foo.dll
            // relative to the current directory.
            int pos = loadDll.IndexOf(",");
            if(pos != -1)loadDll = loadDll.Substring(0, pos);
            string dllPath = Path.Combine(".", loadDll + ".dll");
            return Assembly.LoadFrom(dllPath);
        }

        static XmlReader Transform(string definitionFile, string xslFile)
        {
            XslCompiledTransform trans = new XslCompiledTransform();
            Stream stream = File.OpenRead(xslFile);
            try
            {
                trans.Load(XmlReader.Create(stream));
                stream.Close();
            }
            finally
            {
                if (stream != null) stream.Dispose();
            }

            // The transformed XML is buffered in memory, and the stream is rewound to position 0
            // so the returned reader starts at the beginning.
            MemoryStream mw = new MemoryStream();
            stream = File.OpenRead(definitionFile);
            try
            {
                trans.Transform(
                   XmlReader.Create(stream),
                   XmlWriter.Create(mw));
            }
            finally
            {
                if (stream != null) stream.Dispose();
            }
            mw.Position = 0;
            return XmlReader.Create(mw);
        }

        static string DeriveSourceFile(string file, string extension)
        {
            // Path.GetExtension includes the dot, so cutting its length removes ".xml" whole; e.g.
            // "defs/client.xml" with extension "cs" yields "defs/client.cs", while a name with no
            // extension just gets ".cs" appended.
            string oldExtension = Path.GetExtension(file);
            if (!String.IsNullOrEmpty(oldExtension))
            {
                file = file.Substring(0, file.Length - oldExtension.Length);
            }
            return file + '.' + extension;
        }

        static void Usage()
        {
            string usage =
                "Usage: WebServiceClientGenerator DefinitionFile [SourceFile] [XslFile]\r\n" +
                "    DefinitionFile:\r\n" +
                "        The XML definition file describes what Web Service client to  generate.\r\n" +
                "        If the XslFile is provide, the definition  file  is  transformed  using\r\n" +
                "        XSLT.\r\n" +
                "    SourceFile:\r\n" +
                "        Specifies the full path of the source file to be generated. If the file\r\n" +
                "        extension is not given, the default  source  file  extension  is  used.\r\n" +
                "        If this parameter is omitted,  default  to  the  definition  file  with\r\n" +
                "        extension replaced by the default source file extension.\r\n" +
                "    XslFile:\r\n" +
                "        If present, the definition file is transformed using this XSLT file.";
            Console.Error.WriteLine(usage);
        }
    }
}
