/*
 * Declares the two-way conversion contract: turning request text into outgoing text, and turning
 * reply text back.
 */
using System;

namespace RalreLix
{
    interface ConvertVan
    {
        void convertInput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, String input, ref String output);

        void convertOutput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, String input, ref String output);
    }
}
