using System.Collections.Generic;
using System.Linq;

namespace MedicalDrawingApp.Extentions
{
    public static class StackExtensions
    {
        /// <summary>
        /// Takes the item nearest the top out of the stack; the others keep their order.
        /// </summary>
        public static void Remove<T>(this Stack<T> stack, T item)
        {
            var items = stack.ToList();
            items.Remove(item);
            stack.Clear();
            for (int i = items.Count - 1; i >= 0; i--)
                stack.Push(items[i]);
        }
    }
}
