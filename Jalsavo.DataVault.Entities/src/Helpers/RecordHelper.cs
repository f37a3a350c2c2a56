/*
 * Copies property values between objects of possibly different types by matching public property
 * names through reflection. CopyRecord fills a new TOut, while Apply overwrites an existing object
 * in place and returns it for chaining.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Jalsavo.DataVault.Entities.Helpers
{
    public static class RecordHelper
    {
        /// <summary>
        /// Needs a parameterless TOut constructor; values are assigned as they are, so
        /// reference-typed properties end up shared by both objects, and same-named properties of
        /// incompatible types make SetValue throw.
        /// </summary>
        public static TOut CopyRecord<TIn, TOut>(TIn input)
            where TIn : class
            where TOut : class
        {
            if (input == null)
                return null;
            var output = Activator.CreateInstance<TOut>();
            // Properties come from the type arguments, not the runtime types, so members found
            // only on a derived runtime type are not copied.
            var inputProperties = typeof(TIn).GetProperties();
            var outputProperties = typeof(TOut).GetProperties();
            foreach (var inputProperty in inputProperties)
            {
                var outputProperty = outputProperties
                    .FirstOrDefault(p => p.Name == inputProperty.Name);
                if (outputProperty != null && outputProperty.CanWrite)
                {
                    outputProperty.SetValue(output, inputProperty.GetValue(input));
                }
            }
            return output;
        }

        public static TSelf Apply<TSelf, TOther>(this TSelf self, TOther other)
            where TSelf : class
            where TOther : class
        {
			if (other == null) return self;
            var selfProperties = typeof(TSelf).GetProperties();
            var otherProperties = typeof(TOther).GetProperties();

            foreach (var selfProperty in selfProperties)
            {
                var matchingProperty = otherProperties
                    .FirstOrDefault(p => p.Name == selfProperty.Name);

                // A property is copied only when it is writable on both sides, and a null value in
                // other overwrites self's value as well.
                if (matchingProperty != null && matchingProperty.CanWrite && selfProperty.CanWrite)
                {
                    var otherValue = matchingProperty.GetValue(other);
                    selfProperty.SetValue(self, otherValue);
                }
            }

            return self;
        }
    }
}
