namespace Img2DCMMF_Fody
{
    /// <summary>This class is used just to identify if the assembly was processed.</summary>
    class ProcessedByFody
    {
        /// <summary>
        /// These are const, so their values are copied into any code that reads them.
        /// </summary>
        internal const string FodyVersion = "6.1.1.0";

        internal const string Costura = "4.1.0.0";
    }
}
