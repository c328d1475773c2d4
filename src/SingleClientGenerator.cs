using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Web.Services;
using System.Web.Services.Description;

namespace WebServiceClientGenerator
{
    /// <summary>
    /// Generates one client class implementing the given interfaces, inside a single code
    /// namespace.
    /// </summary>
    public class SingleClientGenerator : AbstractClientGenerator
    {
        private string _fileName;
        private string _fileExtension;
        private string _classNamespace;
        private string _className;
        private string _xmlNamespace;
        private Type[] _interfaces;

        /// <summary>
        /// Gets or sets the Namespace of the class to generate.
        /// </summary>
        public string ClassNamespace
        {
            get { return _classNamespace; }
            set
            {
                CodeUtils.CheckEmptyOrNullStringSetter(value);
                _classNamespace = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the class to generate.
        /// </summary>
        public string ClassName
        {
            get { return _className; }
            set
            {
                CodeUtils.CheckEmptyOrNullStringSetter(value);
                _className = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the file in which the code should be generated.
        /// </summary>
        /// <remarks>If this property is not explicitly set, the it will default to same
        /// as ClassName.</remarks>
        public string FileName
        {
            // Falls back to ClassName while unset. Assigning null restores the fallback.
            get { return _fileName ?? _className; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Gets or sets the file extension name for the file in which the code should be generated.
        /// </summary>
        /// <remarks>If this property is not explicitly set, the it will default to the default
        /// file extension for CodeDomProvider.</remarks>
        public string FileExtension
        {
            // Read from the current CodeDomProvider on each access, so a later provider change is
            // picked up. The value carries no leading dot, since Generate adds one.
            get { return _fileExtension ?? CodeDomProvider.FileExtension; }
            set { _fileExtension = value; }
        }

        public Type[] Interfaces
        {
            get { return _interfaces; }
            set
            {
                CodeUtils.CheckEmptyOrNullCollectionSetter(value);
                _interfaces = value;
            }
        }


        ///<summary>
        /// Gets or sets the XML namespace that the WebService to be invoking according to
        /// its WSDL.
        ///</summary>
        public string XmlNamespace
        {
            get { return _xmlNamespace; }
            set
            {
                CodeUtils.CheckEmptyOrNullStringSetter(value);
                _xmlNamespace = value;
            }
        }

        /// <summary>
        /// Namespace, class name and XML namespace must be non-empty, and at least one interface is
        /// required. The params form lets callers list interfaces directly.
        /// </summary>
        public SingleClientGenerator(string classNamespace, string className, string xmlNamespace, params Type[] interfaces)
        {
            CodeUtils.CheckStringArgumentEmptyOrNull(classNamespace, "classNamespace");
            CodeUtils.CheckStringArgumentEmptyOrNull(className, "className");
            CodeUtils.CheckStringArgumentEmptyOrNull(xmlNamespace, "xmlNamespace");
            CodeUtils.CheckCollectionArgumentEmptyOrNull(interfaces, "interfaces");

            _classNamespace = classNamespace;
            _className = className;
            _interfaces = interfaces;
            _xmlNamespace = xmlNamespace;
        }

        /// <summary>
        /// dirPath names a directory. For example, "out" with FileName "Client" and extension "cs"
        /// targets "out/Client.cs".
        /// </summary>
        public void Generate(String dirPath)
        {
            CodeUtils.CheckArgumentNull(dirPath, "dirPath");

            String targetFilePath = Path.Combine(dirPath, FileName + "." + FileExtension);
            GenerateIfDifferent(targetFilePath);
        }

        override
        public void Generate(TextWriter writer)
        {
            CodeUtils.CheckArgumentNull(writer, "writer");

            ICodeGenerator codeGenerator = CodeDomProvider.CreateGenerator(writer);
            CodeGeneratorOptions options = CodeGeneratorOptions;

            // The disable and restore calls bracket the namespace output. Keep namespace
            // generation between them so the generated code falls inside that range.
            DisableDocumentationWarning(writer, codeGenerator, options);

            codeGenerator.GenerateCodeFromNamespace(
                ImplementWebServiceClient(ClassNamespace, ClassName, Interfaces, XmlNamespace),
                writer,
                options);

            RestoreDocumentationWarning(writer, codeGenerator, options);
        }


        /// <summary>
        /// Wraps the single generated class in a namespace named classNamespace.
        /// </summary>
        private static CodeNamespace ImplementWebServiceClient(String classNamespace, String className, Type[] interfaces, String xmlNamespace)
        {
            CodeNamespace ns = new CodeNamespace(classNamespace);
            // define the class
            CodeTypeDeclaration proxyClass = GenerateClassCode(className, xmlNamespace, interfaces);

            ns.Types.Add(proxyClass);

            return ns;
        }
    }
}
