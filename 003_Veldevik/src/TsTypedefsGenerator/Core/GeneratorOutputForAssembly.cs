/*
 * Pairs a file name with the generated code text for one assembly; both are set at construction.
 */
namespace Veldevik.TsTypedefsGenerator.Core
{
    public class GeneratorOutputForAssembly
    {
        public GeneratorOutputForAssembly(string fileName, string code)
        {
            this.FileName = fileName;
            this.Code = code;
        }

        public string FileName { get; private set; }

        public string Code { get; private set; }
    }
}
