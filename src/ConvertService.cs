/*
 * Forwards each conversion request unchanged to the ConvertVan given at construction, so the
 * conversion rules depend entirely on which implementation is injected.
 */
namespace RalreLix
{
    class ConvertService
    {
        private readonly ConvertVan convertVan;

        public ConvertService(ConvertVan convertVan) {
            this.convertVan = convertVan;
        }

        public void convertInput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, string input, ref string output)
        {
            // The converted text comes back through the ref output parameter.
            convertVan.convertInput(valvitraInput, valvitraOutput, input, ref output);
        }

        public void convertOutput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, string input, ref string output)
        {
            convertVan.convertOutput(valvitraInput, valvitraOutput, input, ref output);
        }
    }
}
