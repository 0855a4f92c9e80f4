/*
 * A pass-through ConvertVan where both directions copy the input string to output and ignore the
 * Valvitra input and output objects.
 */
namespace RalreLix
{
    class ConvertVALVITRA : ConvertVan
    {
        public void convertInput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, string input, ref string output)
        {
            output = input;
        }

        public void convertOutput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, string input, ref string output)
        {
            output = input;
        }
    }
}
