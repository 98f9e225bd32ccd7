/*
 * Binding converter that subtracts the fixed Amount from a double, e.g. 300 with Amount 20 gives
 * 280.
 */
using System;

namespace TorroRen.Converters
{
    public class SubtractConverter : OneWayConverterBase<double, double>
    {
        public double Amount { get; set; }

        public override double Convert(double input, object parameter)
        {
            return input - Amount;
        }
    }
}
