/*
 * Contract for an integer up-down control with a settable value and a settable minimum.
 */
namespace FormItems.Abstractions {
    public interface IIntegerUpDownControl {
        int Value { get; set; }
        int MinimumValue { get; set; }
    }
}
