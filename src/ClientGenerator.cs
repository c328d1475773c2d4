/*
 * Builds source code for SOAP client proxy classes from interface types and writes it out through
 * a CodeDom provider. MultiClientGenerator walks the configured groups and emits one namespace per
 * group. In each namespace, GenerateClassCode builds one class per class entry: it derives from
 * SoapHttpClientProtocol and implements the listed interfaces. Every interface method, inherited
 * ones included, becomes a method that passes its in and ref arguments to Invoke and unpacks the
 * returned object array. MethodSignature acts as a dictionary key, so a method declared by several
 * interfaces is emitted once. AbstractGenerator writes the output to a file only when the file is
 * missing or its bytes differ from the freshly generated text.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Reflection.Emit;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.IO;

namespace WebServiceClientGenerator {
	public abstract class AbstractGenerator : ICodeWriter {

		private CodeDomProvider _codeDomProvider;

		private CodeGeneratorOptions _codeGeneratorOptions;

		/// <summary>
		/// Lazily creates a C# provider on first read, so callers that never set one get C# output;
		/// the setter rejects null, so the getter never returns null.
		/// </summary>
		public CodeDomProvider CodeDomProvider {
			get {
				if (_codeDomProvider == null) {
					_codeDomProvider = new Microsoft.CSharp.CSharpCodeProvider();
				}
				return _codeDomProvider;
			}
			set {
				CodeUtils.CheckNullSetter(value);
				_codeDomProvider = value;
			}
		}


		public CodeGeneratorOptions CodeGeneratorOptions {
			get {
				if (_codeGeneratorOptions == null) {
					_codeGeneratorOptions = new CodeGeneratorOptions();
				}
				return _codeGeneratorOptions;
			}
			set {
				CodeUtils.CheckNullSetter(value);
				_codeGeneratorOptions = value;
			}
		}

		public abstract void Generate(TextWriter writer);


		/// <summary>
		/// Generates into memory first when the file exists, so an unchanged file keeps its
		/// timestamp and is not rewritten.
		/// </summary>
		protected virtual void GenerateIfDifferent(string filePath) {
			FileInfo file = new FileInfo(filePath);

			byte[] buffer = null;
			int bufferSize = 0;

			if (file.Exists) {
				using (MemoryStream stream = new MemoryStream()) {
					// Only flushes the StreamWriter rather than disposing it, since disposing
					// would also close the MemoryStream before its contents are read.
					GenerateAndFlush(new StreamWriter(stream));
					stream.Position = 0;
					// GetBuffer returns the stream's whole backing array, which can be longer than
					// the written data, so bufferSize from Length bounds both the comparison and
					// the later write.
					buffer = stream.GetBuffer();
					bufferSize = (int)stream.Length;
					stream.Close();
				}

				// A length mismatch already proves a difference, so the byte comparison runs only
				// for equal sizes.
				if (file.Length == bufferSize) {
					byte[] fileBuffer = new byte[bufferSize];
					using (Stream oldStream = file.OpenRead()) {
						oldStream.Read(fileBuffer, 0, bufferSize);
						oldStream.Close();
					}

					// Scans from the last byte down and stops at the first mismatch; i reaches -1
					// only when every byte matched, e.g. with three equal bytes i goes 2, 1, 0,
					// then -1.
					int i = bufferSize;
					while (--i >= 0 && fileBuffer[i] == buffer[i]) {
						;
					}

					// no differences found, no need to write the file out
					if (i < 0) {
						return;
					}
				}
			}

			// Reached when the file is missing or differs; Create truncates any existing content.
			using (Stream newStream = file.Create()) {
				// A non-null buffer means the text was already generated for the comparison, so it
				// is reused instead of generating a second time.
				if (buffer != null) {
					newStream.Write(buffer, 0, bufferSize);
				} else {
					GenerateAndClose(new StreamWriter(newStream));
				}
				newStream.Close();
			}
		}

		/// <summary>
		/// Disposing the writer also closes the file stream it wraps.
		/// </summary>
		private void GenerateAndClose(TextWriter writer) {
			using (writer) {
				Generate(writer);
				writer.Close();
			}
		}

		private void GenerateAndFlush(TextWriter writer) {
			Generate(writer);
			writer.Flush();
		}
	}

	public abstract class AbstractClientGenerator : AbstractGenerator {

		/// <summary>
		/// Global references make generated code name these types with a global:: prefix, so names
		/// in the generated namespaces cannot shadow them.
		/// </summary>
		private static readonly CodeTypeReference _typeSoapHttpClientProtocol =
			CodeUtils.NewGlobalTypeReference(typeof(SoapHttpClientProtocol));

		private static readonly CodeTypeReference _typeWebServiceBindingAttribute =
			CodeUtils.NewGlobalTypeReference(typeof(WebServiceBindingAttribute));

		private static readonly CodeTypeReference _objectArrayType =
			CodeUtils.NewGlobalTypeReference(typeof(object[]));

		/// <summary>
		/// One declaration instance is shared and attached to every generated method.
		/// </summary>
		private static readonly CodeAttributeDeclaration _soapDocumentMethodAttribute =
			new CodeAttributeDeclaration(CodeUtils.NewGlobalTypeReference(typeof(SoapDocumentMethodAttribute)));


		/// <summary>
		/// Throws ArgumentException for an empty class name, an empty namespace, an empty interface
		/// list or any non-interface type.
		/// </summary>
		public static CodeTypeDeclaration GenerateClassCode(string className, string xmlNamespace, ICollection<Type> interfaces) {

			CodeUtils.CheckStringArgumentEmptyOrNull(className, "className");
			CodeUtils.CheckStringArgumentEmptyOrNull(xmlNamespace, "xmlNamespace");
			CodeUtils.CheckCollectionArgumentEmptyOrNull(interfaces, "interfaces");

			CodeAttributeDeclaration webServiceAttribute = 
				new CodeAttributeDeclaration(_typeWebServiceBindingAttribute,
							new CodeAttributeArgument("Namespace",
								new CodePrimitiveExpression(xmlNamespace)));

			CodeTypeReference[] types = new CodeTypeReference[interfaces.Count];
			int i = 0;
			foreach (Type type in interfaces) {

				if (!type.IsInterface) {
					throw new ArgumentException("Not an interface type: " + type);
				}

				types[i++] = CodeUtils.NewGlobalTypeReference(type);
			}

#pragma warning disable 0618
            // The class carries WebServiceBinding(Namespace = xmlNamespace), with
            // SoapHttpClientProtocol as its base and the interfaces after it.
            CodeTypeDeclaration clientClass =
				CodeUtils.DefineClass(new CodeAttributeDeclaration[] { webServiceAttribute },
					TypeAttributes.Public, className,
					_typeSoapHttpClientProtocol, types);

			clientClass.Members.AddRange(ImplementInterface(interfaces));
            
			CodeMemberProperty serviceInterface = new CodeMemberProperty();
			serviceInterface.HasSet = true;
			serviceInterface.Attributes = MemberAttributes.Public;
			serviceInterface.Name = "ServiceInterface";
			serviceInterface.Type = CodeUtils.NewGlobalTypeReference(typeof(Type));

			clientClass.Members.Add(serviceInterface);

			CodeMemberProperty tag = new CodeMemberProperty();
			tag.HasSet = true;
			tag.Attributes = MemberAttributes.Public;
			tag.Name = "Tag";
			tag.Type = CodeUtils.NewGlobalTypeReference(typeof(object));

			clientClass.Members.Add(tag);
#pragma warning restore 0618

            return clientClass;
        }

#pragma warning disable 0618
		protected void RestoreDocumentationWarning(TextWriter writer, ICodeGenerator generator, CodeGeneratorOptions options) {
			if (CodeDomProvider is Microsoft.CSharp.CSharpCodeProvider) {
				generator.GenerateCodeFromCompileUnit(new CodeSnippetCompileUnit("#pragma warning restore 1591"),
					writer, options ?? CodeGeneratorOptions);
			}
		}

		protected void DisableDocumentationWarning(TextWriter writer, ICodeGenerator generator, CodeGeneratorOptions options) {
			if (CodeDomProvider is Microsoft.CSharp.CSharpCodeProvider) {
				generator.GenerateCodeFromCompileUnit(new CodeSnippetCompileUnit("#pragma warning disable 1591"),
					writer, options ?? CodeGeneratorOptions);
			}
		}
#pragma warning restore 0618

		/// <summary>
		/// Type.GetMethods on an interface returns only the methods it declares itself, so each
		/// inherited interface from GetInterfaces is added separately.
		/// </summary>
		private static CodeTypeMemberCollection ImplementInterface(IEnumerable<Type> interfaces) {
			Dictionary<MethodSignature, CodeTypeReferenceCollection> methodMap =
				new Dictionary<MethodSignature, CodeTypeReferenceCollection>();

			// for each type of interface
			foreach (Type type in interfaces) {
				AddMethodsToMap(methodMap, type);

				// for each super interface of a type
				foreach (Type superInterface in type.GetInterfaces()) {
					AddMethodsToMap(methodMap, superInterface);
				}
			}

			CodeTypeMemberCollection methods = new CodeTypeMemberCollection();
			foreach (KeyValuePair<MethodSignature, CodeTypeReferenceCollection> pair in methodMap) {
				methods.Add(ImplementWebMethod(pair.Key, pair.Value));
			}

			return methods;
		}

		/// <summary>
		/// Signatures match on name and parameter types, directions and optionality, so Foo(int)
		/// declared in two interfaces maps to one entry; the first signature stored supplies the
		/// return type and parameter names of the generated method.
		/// </summary>
		private static void AddMethodsToMap(IDictionary<MethodSignature, CodeTypeReferenceCollection> methodMap, Type type
) {
			foreach (MethodInfo method in type.GetMethods()) {
				MethodSignature methodSignature = new MethodSignature(method);

				CodeTypeReferenceCollection collection;
				if (!methodMap.TryGetValue(methodSignature, out collection)) {
					collection = new CodeTypeReferenceCollection();
					methodMap[methodSignature] = collection;
				}

				// Records the declaring interface, so the generated method lists every interface
				// it implements.
				collection.Add(CodeUtils.NewGlobalTypeReference(method.DeclaringType));
			}
		}

		private static CodeMemberMethod ImplementWebMethod(MethodSignature method, CodeTypeReferenceCollection interfaceCollection) {

			CodeTypeReference returnType = CodeUtils.NewGlobalTypeReference(method.ReturnType);

            CodeMemberMethod target =
				CodeUtils.DefineMethod(new CodeAttributeDeclaration[] { _soapDocumentMethodAttribute },
					MemberAttributes.Public,
					returnType, method.Name);

			target.ImplementationTypes.AddRange(interfaceCollection);

			bool voidReturn = method.ReturnType == typeof(void);

			List<CodeVariableReferenceExpression> inVariables = new List<CodeVariableReferenceExpression>();
			List<OutParam> inoutParams = new List<OutParam>();
			foreach (MethodSignature.Parameter parameter in method.Parameters) {
				CodeTypeReference type = CodeUtils.NewGlobalTypeReference(parameter.Type);
				FieldDirection direction = parameter.FieldDirection;
				CodeVariableReferenceExpression variable =
					CodeUtils.DefineParameter(target, type, direction, parameter.Name);

				// In and ref parameters are sent to the service; out and ref parameters are read
				// back from the result array.
				if (direction != FieldDirection.Out) {
					inVariables.Add(variable);
				}

				if (direction != FieldDirection.In) {
					inoutParams.Add(new OutParam(type, variable));
				}
			}

			CodeThisReferenceExpression thisRef = new CodeThisReferenceExpression();

			// Produces this.Invoke("Name", new object[] { inArgs }), passing arguments in their
			// declared order.
			CodeMethodInvokeExpression invokeExpression =
				new CodeMethodInvokeExpression(thisRef, "Invoke",
					new CodePrimitiveExpression(method.Name),
					new CodeArrayCreateExpression(_objectArrayType, inVariables.ToArray()));

			CodeVariableReferenceExpression resultVariable = null;
			// A result variable is declared only when a return value or out/ref value has to be
			// read back; otherwise the call stands alone as a statement.
			if (voidReturn && inoutParams.Count == 0) {
				target.Statements.Add(invokeExpression);
			} else {
				resultVariable = CodeUtils.DefineVariable(target, _objectArrayType, "result", invokeExpression);
			}

			// result[0] holds the return value of a non-void method, so out/ref values start at 1;
			// for int Foo(ref a, out b) the body assigns a = result[1], b = result[2], then
			// returns (int)result[0].
			int index = (voidReturn) ? 0 : 1;
			foreach (AbstractClientGenerator.OutParam outParam in inoutParams) {
				target.Statements.Add(
					new CodeAssignStatement(outParam.Variable,
						new CodeCastExpression(outParam.Type,
							CodeUtils.ArrayIndex(resultVariable, index++))));
			}

			if (!voidReturn) {
				CodeMethodReturnStatement ret = new CodeMethodReturnStatement();
				ret.Expression = new CodeCastExpression(returnType, CodeUtils.ArrayIndex(resultVariable, 0));
				
				target.Statements.Add(ret);
			}

			return target;
		}

		/// <summary>
		/// Pairs the type used for the cast with the variable that receives the unpacked value.
		/// </summary>
		private struct OutParam {
			public CodeTypeReference Type;
			public CodeVariableReferenceExpression Variable;

			public OutParam(CodeTypeReference type, CodeVariableReferenceExpression variable) {
				this.Type = type;
				this.Variable = variable;
			}
		}

	}

	public class MultiClientGenerator : AbstractClientGenerator {

		private readonly IWebServiceConfig _config;

		public MultiClientGenerator(IWebServiceConfig config) {
			CodeUtils.CheckArgumentNull(config, "config");

			_config = config;
		}

		/// <summary>
		/// Appends the provider's extension when the path has none, e.g. "Clients" becomes
		/// "Clients.cs" with the C# provider.
		/// </summary>
		public void Generate(string filePath) {
			CodeUtils.CheckArgumentNull(filePath, "filePath");

			if (String.IsNullOrEmpty(Path.GetExtension(filePath))) {
				filePath += "." + CodeDomProvider.FileExtension;
			}

			GenerateIfDifferent(filePath);
		}

		public override void Generate(TextWriter writer) {
			CodeUtils.CheckArgumentNull(writer, "writer");

			ICodeGenerator generator = CodeDomProvider.CreateGenerator(writer);
			CodeGeneratorOptions options = CodeGeneratorOptions;

			DisableDocumentationWarning(writer, generator, options);

			foreach (IWebServiceGroupConfig group in _config.Groups) {
				generator.GenerateCodeFromNamespace(ImplementClientGroup(group), writer, options);
			}

			RestoreDocumentationWarning(writer, generator, options);
		}

		private static CodeNamespace ImplementClientGroup(IWebServiceGroupConfig group) {
			CodeNamespace codeNamespace = new CodeNamespace(group.ClientNamespace);
			
			foreach(IWebServiceClassConfig classConfig in group.Classes) {
				CodeTypeDeclaration codeClass =
					AbstractClientGenerator.GenerateClassCode(classConfig.ClientClassName, 
						classConfig.XmlNamespace, classConfig.Interfaces);

				codeNamespace.Types.Add(codeClass);
			}
			return codeNamespace;
		}

	}

	/// <summary>
	/// Identifies a method by name and parameter list for grouping across interfaces; return type
	/// does not take part in equality or hashing.
	/// </summary>
	internal class MethodSignature {

		/// <summary>
		/// Shared empty list for parameterless methods, so no array is allocated for them.
		/// </summary>
		private static readonly IList<Parameter> _emptyParameters = new Parameter[0];

		private string _name;

		/// <summary>
		/// Caches the hash, which holds because the name and parameters are only assigned in the
		/// constructor.
		/// </summary>
		private int? _hashCode;

		internal string Name {
			get {
				return _name;
			}
		}

		internal IList<Parameter> Parameters {
			get {
				return _parameters;
			}
		}

		internal Type ReturnType {
			get {
				return _returnType;
			}
		}

		private IList<Parameter> _parameters = _emptyParameters;

		private Type _returnType = typeof(void);

		public MethodSignature(MethodInfo method) {
			CodeUtils.CheckArgumentNull(method, "method");
			_name = method.Name;
			_returnType = method.ReturnType;

			ParameterInfo[] parameters = method.GetParameters();
			if (parameters.Length != 0) {
				_parameters = new Parameter[parameters.Length];

				for (int i = 0; i < parameters.Length; i++) {
					_parameters[i] = new Parameter(parameters[i]);
				}
			}
		}

		public override bool Equals(object obj) {
			return ReferenceEquals(this, obj) || Equals(obj as MethodSignature);
		}

		/// <summary>
		/// Parameter names and return type are ignored, so Foo(int x) and Foo(int y) are equal.
		/// </summary>
		public bool Equals(MethodSignature another) {
			return (another != null && another._name == _name && ListEquals(another._parameters, _parameters));
		}

		private static bool ListEquals<T>(IList<T> x, IList<T> y) {
			if (ReferenceEquals(x, y)) return true;
			if (x == null || y == null) return false;
			// Equal counts are checked first, so the paired enumeration below visits every element
			// of both lists.
			if (x.Count != y.Count) return false;

			IEnumerator<T> xe = x.GetEnumerator();
			IEnumerator<T> ye = y.GetEnumerator();
			while (xe.MoveNext() && ye.MoveNext()) {
				if (!xe.Current.Equals(ye.Current)) return false;
			}
			return true;
		}

		/// <summary>
		/// XOR of name and parameter hashes does not depend on order, so Foo(int, string) and
		/// Foo(string, int) hash alike; Equals still tells them apart.
		/// </summary>
		public override int GetHashCode() {
			if (!_hashCode.HasValue) {
				int hashCode = _name.GetHashCode();
				foreach (Parameter parameter in _parameters) {
					hashCode ^= parameter.GetHashCode();
				}
				_hashCode = hashCode;
			}
			return _hashCode.Value;
		}

		internal class Parameter {

			private Type _type;

			private string _name;

			private FieldDirection _fieldDirection = FieldDirection.In;

			private bool _isOptional = false;

			internal FieldDirection FieldDirection {
				get {
					return _fieldDirection;
				}
			}

			internal Type Type {
				get {
					return _type;
				}
			}

			internal string Name {
				get {
					return _name;
				}
			}

			internal Parameter(ParameterInfo parameter) {
				CodeUtils.CheckArgumentNull(parameter, "info");

				_type = parameter.ParameterType;
				// Unwraps by-ref types, so ref int and int share a Type; the direction field keeps
				// them distinct.
				if (_type.IsByRef) _type = _type.GetElementType();

				_isOptional = parameter.IsOptional;
				_fieldDirection = CodeUtils.DetermineParameterDirection(parameter);
				_name = parameter.Name;
			}

			public override bool Equals(object obj) {
				return ReferenceEquals(this, obj) || Equals(obj as Parameter);
			}

			/// <summary>
			/// Compares type identity, direction and optionality but not the name, matching how
			/// MethodSignature ignores parameter names.
			/// </summary>
			public bool Equals(Parameter another) {
				return (another != null && (object)another._type == (object)_type &&
					another._fieldDirection == _fieldDirection &&
					another._isOptional == _isOptional);
			}

			public override int GetHashCode() {
				return _type.GetHashCode() ^
					(_fieldDirection).GetHashCode() ^
					_isOptional.GetHashCode();
			}

		}
	}
}
