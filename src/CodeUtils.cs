using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Reflection;

namespace WebServiceClientGenerator {
    public static class CodeUtils {

#pragma warning disable 0618
        /// <summary>
        ///     Creates a <see cref="CodeArrayIndexerExpression"/> object which references an array element.
        /// </summary>
        /// <param name="array">
        /// The array variable that contains the array elements you want to reference.
        /// </param>
        /// <param name="index">
        /// The index of the array element you want to reference.
        /// </param>
        /// <returns>
        /// The element of the specified array at the specified index.
        /// </returns>
        public static CodeArrayIndexerExpression ArrayIndex(CodeExpression array, int index) {
			return new CodeArrayIndexerExpression(array, new CodePrimitiveExpression(index));
		}
#pragma warning restore 0618

        /// <summary>
        ///     Determines the <see cref="FieldDirection"/> of the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The <see cref="ParameterInfo"/> whose direction you want to know.
        /// </param>
        /// <returns>
        /// A <see cref="FieldDirection"/> value indicating the direction of the
        /// specified parameter.
        /// </returns>
        public static FieldDirection DetermineParameterDirection(ParameterInfo parameter) {
			FieldDirection result;
			// Out is checked first because out parameters are also ByRef; the reverse order would
			// report them as Ref.
			if (parameter.IsOut) {
				result = FieldDirection.Out;
			} else if (parameter.ParameterType.IsByRef) {
				result = FieldDirection.Ref;
			} else {
				result = FieldDirection.In;
			}
			return result;
		}

		/// <summary>
		///     Creates a <see cref="CodeMemberMethod"/> object.
		/// </summary>
		/// <param name="attributes">
		/// The attributes you want to apply to the member.
		/// </param>
		/// <param name="modifier">
		/// Specifies the attributes of the type member.
		/// </param>
		/// <param name="returnType">
		/// The return type of the member.
		/// </param>
		/// <param name="name">
		/// The name of the member.
		/// </param>
		/// <param name="parameters">
		/// The parameters of the member.
		/// </param>
		/// <returns>
		/// A new <see cref="CodeMemberMethod"/> object.
		/// </returns>
		public static CodeMemberMethod DefineMethod(
            CodeAttributeDeclaration[] attributes,
            MemberAttributes modifier, CodeTypeReference returnType,
			string name, params CodeParameterDeclarationExpression[] parameters) {

			// Attributes and parameters are appended in the order given; a null attributes array
			// is not filtered out here.
			CodeMemberMethod method = new CodeMemberMethod ();

			method.Name = name;
			method.Attributes = modifier;
			method.ReturnType = returnType;

			method.CustomAttributes.AddRange(attributes);
			method.Parameters.AddRange(parameters);

			return method;
		}

		/// <summary>
		///     Declares a variable in the specified <see cref="CodeMemberMethod"/> object.
		/// </summary>
		/// <param name="method">
		/// The <see cref="CodeMemberMethod"/> in which to define the variable.
		/// </param>
		/// <param name="type">
		/// The type of the variable.
		/// </param>
		/// <param name="name">
		/// The name of the variable.
		/// </param>
		/// <param name="initializer">
		/// An expression which initialize the variable.
		/// </param>
		/// <returns>
		/// The <see cref="CodeVariableReferenceExpression"/> object that references the
		/// newly created variable.
		/// </returns>
		public static CodeVariableReferenceExpression DefineVariable(CodeMemberMethod method,
				CodeTypeReference type, string name, CodeExpression initializer) {

			// The returned reference holds only the name, so the caller must avoid names already
			// used by parameters or other locals in the method.
			CodeVariableDeclarationStatement statement = 
				new CodeVariableDeclarationStatement(type, name, initializer);

			method.Statements.Add(statement);
			return new CodeVariableReferenceExpression(name);
		}

		/// <summary>
		///     Defines an in-parameter of a method in the specified
		///     <see cref="CodeMemberMethod"/> object.
		/// </summary>
		/// <param name="method">
		/// The <see cref="CodeMemberMethod"/> object in which to define the parameter.
		/// </param>
		/// <param name="type">
		/// The type of the parameter.
		/// </param>
		/// <param name="name">
		/// The name of the parameter.
		/// </param>
		/// <returns>
		/// The <see cref="CodeVariableReferenceExpression"/> that references the newly
		/// created parameter.
		/// </returns>
		public static CodeVariableReferenceExpression DefineParameter(CodeMemberMethod method, CodeTypeReference type, string name) {
			return DefineParameter(method, type, FieldDirection.In, name);
		}

		/// <summary>
		///     Defines an parameter of a method in the specified
		///     <see cref="CodeMemberMethod"/> object.
		/// </summary>
		/// <param name="method">
		/// The <see cref="CodeMemberMethod"/> object in which to define the parameter.
		/// </param>
		/// <param name="type">
		/// The type of the parameter.
		/// </param>
		/// <param name="direction">
		/// The attributes of the parameter.
		/// </param>
		/// <param name="name">
		/// The name of the parameter.
		/// </param>
		/// <returns>
		/// The <see cref="CodeVariableReferenceExpression"/> that references the newly
		/// created parameter.
		/// </returns>
		public static CodeVariableReferenceExpression DefineParameter(CodeMemberMethod method, CodeTypeReference type, FieldDirection direction, string name) {
			// Parameters are appended, so the call order sets the parameter order of the generated
			// signature.
			CodeParameterDeclarationExpression param = 
				new CodeParameterDeclarationExpression(type, name);

			param.Direction = direction;

			method.Parameters.Add(param);
			return new CodeVariableReferenceExpression(name);
		}

        /// <summary>
        /// Generic class with no attributes, base type or interfaces.
        /// </summary>
        public static CodeTypeDeclaration DefineClass(TypeAttributes modifier,
            string name, params CodeTypeParameter[] typeParameters) {
            return DefineClass(null, modifier, name, typeParameters, null, null);
		}

        public static CodeTypeDeclaration DefineClass (TypeAttributes modifier,
			string name, CodeTypeReference baseType,
			params CodeTypeReference [] interfaces) {

            return DefineClass(null, modifier, name, null, baseType, interfaces);
		}

        public static CodeTypeDeclaration DefineClass(
            CodeAttributeDeclaration[] attributes, TypeAttributes modifier,
            string name, CodeTypeReference baseType,
            params CodeTypeReference[] interfaces) {

            return DefineClass(attributes, modifier, name, null, baseType, interfaces);
        }

        public static CodeTypeDeclaration DefineClass(
            CodeAttributeDeclaration[] attributes, TypeAttributes modifier,
            string name, CodeTypeParameter[] typeParameters, 
            CodeTypeReference baseType, params CodeTypeReference[] interfaces) {

            return DefineType(attributes, modifier, TypeType.Class, name, typeParameters, baseType, interfaces);
        }

        private static CodeTypeDeclaration DefineType(CodeAttributeDeclaration[] attributes, TypeAttributes modifier,
			TypeType typeType, string name, CodeTypeParameter[] typeParameters,
			CodeTypeReference baseType, CodeTypeReference[] interfaces) {

			CodeTypeDeclaration type = new CodeTypeDeclaration();
			type.Name = name;
			type.TypeAttributes = modifier;

			// The TypeType flag sets the kind of declaration; the TypeAttributes in modifier only
			// set visibility and similar modifiers.
			switch (typeType) {
				case TypeType.Class:
					type.IsClass = true;
					break;
				case TypeType.Interface:
					type.IsInterface = true;
					break;
				case TypeType.Struct:
					type.IsStruct = true;
					break;
				case TypeType.Enum:
					type.IsEnum = true;
					break;
			}

			if (attributes != null) {
				type.CustomAttributes.AddRange(attributes);
			}

			if (typeParameters != null) {
				type.TypeParameters.AddRange(typeParameters);
			}

			// The base type is added before the interfaces so it comes first in the base list,
			// where C# requires a base class to be.
			if (baseType != null) {
				type.BaseTypes.Add(baseType);
			}

			if (interfaces != null) {
				type.BaseTypes.AddRange(interfaces);
			}

			return type;
		}

		/// <summary>
		/// Kinds of declaration DefineType can produce.
		/// </summary>
		private enum TypeType {
			Class, Interface, Struct, Enum
		}

#pragma warning disable 0618
        /// <summary>
        /// Emits global:: qualified names so generated code resolves the type from the root
        /// namespace, even when a generated namespace contains a clashing name.
        /// </summary>
        internal static CodeTypeReference NewGlobalTypeReference(Type type) {
            return new CodeTypeReference(type, CodeTypeReferenceOptions.GlobalReference);
        }
#pragma warning restore 0618

        #region Check Arguments

        internal static void CheckArgumentNull(object value, string name) {
            if (value == null) {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Null throws ArgumentNullException; an empty string throws ArgumentException.
        /// </summary>
        internal static void CheckStringArgumentEmptyOrNull(string value, string name) {
            CheckArgumentNull(value, name);

            if (value.Length == 0) {
                throw new ArgumentException(string.Format("Arguement {0} must not be an empty string.",
                    name));
            }
        }

        /// <summary>
        /// Null throws ArgumentNullException; a zero count throws ArgumentException.
        /// </summary>
        internal static void CheckCollectionArgumentEmptyOrNull<T>(ICollection<T> c, string name) {
            CheckArgumentNull(c, name);

            if (c.Count == 0) {
                throw new ArgumentException(string.Format("Argument {0} must not be an empty collection.", name));
            }
        }

        /// <summary>
        /// Uses "value" as the parameter name to match the implicit argument of a property setter.
        /// </summary>
        internal static void CheckNullSetter(object value) {
            CheckArgumentNull(value, "value");
        }

        internal static void CheckEmptyOrNullStringSetter(string value) {
            CheckStringArgumentEmptyOrNull(value, "value");
        }

        internal static void CheckEmptyOrNullCollectionSetter<T>(ICollection<T> value) {
            CheckCollectionArgumentEmptyOrNull(value, "value");
        }

        #endregion

    }
}
