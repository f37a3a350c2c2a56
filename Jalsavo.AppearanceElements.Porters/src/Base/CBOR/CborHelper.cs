/*
 * Turns a CBOR tree into plain .NET values by recursion: maps become string-keyed dictionaries,
 * arrays become lists, and numbers take the narrowest fitting int, long, float or double.
 */
using PeterO.Cbor;

namespace Jalsavo.AppearanceElements.Porters.Base.CBOR;

public static class CborHelper
{
    public static object ConvertToDictionary(CBORObject cbor)
    {
        if (cbor.IsNumber)
        {
            var number = cbor.AsNumber();
            // A non-integer that fits a double is returned as a double before the float branch
            // below is reached, so 1.5 always comes back as a double.
            if (number.CanFitInDouble() && !number.IsInteger())
            {
                return cbor.AsDouble();
            }
            
            if(number.IsInteger())
            {
                if(number.CanFitInInt32())
                {
                    return cbor.AsInt32Value();
                }
                
                if(number.CanFitInInt64())
                {
                    return cbor.AsInt64Value();
                }
            }
            
            // Integers outside the long range, and other numbers not caught above, end here; a
            // float is used only when the number fits one.
            return number.CanFitInSingle() ? cbor.AsSingle() : cbor.AsDouble();
        }
        
        var type = cbor.Type;
        switch (type)
        {
            case CBORType.Map:
            {
                var dictionary = new Dictionary<string, object>();
                foreach (var key in cbor.Keys)
                {
                    // Keys are read with AsString, so a map with a key that is not text throws
                    // instead of converting.
                    dictionary[key.AsString()] = ConvertToDictionary(cbor[key]);
                }
                return dictionary;
            }
            case CBORType.Array:
                return cbor.Values.Select(ConvertToDictionary).ToList();
            case CBORType.TextString:
                return cbor.AsString();
            case CBORType.Boolean:
                return cbor.AsBoolean();
            case CBORType.ByteString:
                return cbor.GetByteString();
            default:
                // Any remaining CBOR type falls back to the library's generic ToObject conversion.
                return cbor.ToObject<object>();
        }
    }
}
