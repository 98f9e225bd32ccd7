/*
 * Shortens DependencyProperty.Register by taking the property and owner types as type arguments,
 * with overloads for an optional default value and an optional change callback.
 */
using System.Windows;

namespace TorroRen.Helpers
{
    public static class DP
    {
        //Register without default value
        public static DependencyProperty Register<TProperty, TOwner>(string propertyName)
        {
            // Without a default, the metadata gets default(TProperty): null for reference types, 0
            // or false for value types.
            return DependencyProperty.Register(propertyName, typeof(TProperty), typeof(TOwner),
                new PropertyMetadata(default(TProperty)));
        }
        //Register with default value
        public static DependencyProperty Register<TProperty, TOwner>(string propertyName, TProperty defaultValue)
        {
            // defaultValue is typed as TProperty, so a default of the wrong type fails at compile
            // time and not when Register runs.
            return DependencyProperty.Register(propertyName, typeof(TProperty), typeof(TOwner),
                new PropertyMetadata(defaultValue));
        }

        //Register without default value but with callback
        public static DependencyProperty Register<TProperty, TOwner>(string propertyName, PropertyChangedCallback changedCallback)
        {
            // As with every overload, registering the same name twice on one owner type throws
            // ArgumentException.
            return DependencyProperty.Register(propertyName, typeof(TProperty), typeof(TOwner),
               new PropertyMetadata(default(TProperty), changedCallback));
        }

        //Register with default value and with callback
        public static DependencyProperty Register<TProperty, TOwner>(string propertyName, TProperty defaultValue, PropertyChangedCallback changedCallback)
        {
            return DependencyProperty.Register(propertyName, typeof(TProperty), typeof(TOwner),
                new PropertyMetadata(defaultValue, changedCallback));
        }
    }
}
