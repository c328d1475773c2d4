/*
 * Contract for writing generated source to a TextWriter using configurable CodeDom provider and
 * options.
 */
using System.CodeDom.Compiler;
using System.IO;

namespace WebServiceClientGenerator
{
    public interface ICodeWriter
    {
        CodeDomProvider CodeDomProvider { get; set; }

        CodeGeneratorOptions CodeGeneratorOptions { get; set; }

        void Generate(TextWriter writer);
    }
}
