/*
 * Contract for a hex code box: gets or sets the code, reports validity, and signals invalid input.
 */
namespace FormItems.Abstractions {
    public interface IHexCodeBox {
        string HexCode { get; set; }
        bool IsValidHexCode { get; }
        void NotifyInvalidInput();
    }
}
