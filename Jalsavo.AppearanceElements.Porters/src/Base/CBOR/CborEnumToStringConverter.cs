/*
 * Stores an enum in CBOR as its member name in text and parses that name back, rather than storing
 * its number.
 */
using PeterO.Cbor;

namespace Jalsavo.AppearanceElements.Porters.Base.CBOR;

public class CborEnumToStringConverter<TEnum> : ICBORToFromConverter<TEnum> where TEnum : struct, Enum
{
    public TEnum FromCBORObject(CBORObject obj)
    {
        // Enum.Parse is case-sensitive here and throws when the text names no member of TEnum.
        return Enum.Parse<TEnum>(obj.AsString());
    }

    public CBORObject ToCBORObject(TEnum value)
    {
        return CBORObject.FromObject(value.ToString());
    }
}
