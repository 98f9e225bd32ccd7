/*
 * A named List of double, built empty by its parameterless constructor.
 */
using System.Collections.Generic;

namespace MedicalDrawingApp.Helpers
{
    public class DoubleList : List<double>
    {
        public DoubleList()
        {
        }
    }
}
