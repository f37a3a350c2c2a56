/*
 * Registers string converters with TypeSerializationHelper for integer and float points, and for
 * their array, List, IList and IEnumerable forms. Register is the entry point and only forwards to
 * AddCustomConverters, so it must run before these types are converted through that helper. Every
 * point is written as a two-number JSON array [x, y], and every collection as an array of such
 * pairs. For example, points (1,2) and (3,4) write [[1,2],[3,4]]. Readers parse with
 * Newtonsoft.Json and rebuild the requested type, turning a JSON null into a zero point or an
 * empty collection.
 */
using Newtonsoft.Json;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.RilNetCalculations.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppearanceElementsApp.Core.Business.Mapper
{
    public static class MapperRegistration
    {
        /// <summary>
        /// Only calls AddCustomConverters; none of the converters below is in effect until this has
        /// run.
        /// </summary>
        public static void Register() 
        {
            AddCustomConverters();
        }

        private static void AddCustomConverters()
        {
            // PointInt
            TypeSerializationHelper.AddCustomSerialization<PointInt>(
                value =>
                {
                    // The pattern test both checks and casts the incoming value; anything that
                    // fails it, such as null, falls through to the exception.
                    if (value is PointInt point)
                    {
                        // Writes a two-element JSON array, e.g. a point at (3, -7) becomes [3,-7].
                        return JsonConvert.SerializeObject(new[] { point.X, point.Y });
                    }
                    throw new ArgumentException("Value must be of type PointInt.");
                },
                serialized =>
                {
                    // A JSON null gives a null array, so both coordinates fall back to 0. An array
                    // with fewer than two elements throws when indexed.
                    var coords = JsonConvert.DeserializeObject<int[]>(serialized);
                    return new PointInt(coords?[0] ?? 0, coords?[1] ?? 0);
                }
            );

            // PointInt[]
            TypeSerializationHelper.AddCustomSerialization<PointInt[]>(
                value =>
                {
                    if (value is PointInt[] points)
                    {
                        // Each point becomes its own two-element int array, so the output is
                        // nested, such as [[0,0],[5,2]]; an empty array writes [].
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type PointInt[].");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<int[][]>(serialized);
                    // A JSON null maps to an empty array rather than null, so the caller gets a
                    // collection back.
                    if (arrayOfCoords == null)
                    {
                        return Array.Empty<PointInt>();
                    }
                    // Each inner array is read by position: a pair shorter than two elements
                    // throws, and extra elements are ignored.
                    return arrayOfCoords.Select(pair => new PointInt(pair[0], pair[1])).ToArray();
                }
            );

            // List<PointInt>
            TypeSerializationHelper.AddCustomSerialization<List<PointInt>>(
                value =>
                {
                    if (value is List<PointInt> points)
                    {
                        // Same nested [[x,y],...] layout as the array form, so a list and an array
                        // of the same points serialize identically.
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type List<PointInt>.");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<int[][]>(serialized);
                    if (arrayOfCoords == null)
                    {
                        // Returns a new empty List so the result still matches the registered
                        // List<PointInt> type.
                        return new List<PointInt>();
                    }
                    return arrayOfCoords.Select(pair => new PointInt(pair[0], pair[1])).ToList();
                }
            );

            // IList<PointInt>
            TypeSerializationHelper.AddCustomSerialization<IList<PointInt>>(
                value =>
                {
                    // Matches any IList implementation, but reading back builds a List<PointInt>,
                    // so another concrete list type is not preserved.
                    if (value is IList<PointInt> points)
                    {
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type IList<PointInt>.");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<int[][]>(serialized);
                    if (arrayOfCoords == null)
                    {
                        // A JSON null yields an empty List, not null.
                        return new List<PointInt>();
                    }
                    return arrayOfCoords.Select(pair => new PointInt(pair[0], pair[1])).ToList();
                }
            );

            // IEnumerable<PointInt>
            TypeSerializationHelper.AddCustomSerialization<IEnumerable<PointInt>>(
                value =>
                {
                    if (value is IEnumerable<PointInt> points)
                    {
                        // Accepts any sequence; ToArray enumerates it once at write time, so a
                        // lazy sequence runs here.
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type IEnumerable<PointInt>.");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<int[][]>(serialized);
                    if (arrayOfCoords == null)
                    {
                        return Array.Empty<PointInt>();
                    }
                    // Reading returns an array, which satisfies the IEnumerable<PointInt>
                    // registration.
                    return arrayOfCoords.Select(pair => new PointInt(pair[0], pair[1])).ToArray();
                }
            );
            
            // Same [x, y] layout as PointInt but with float coordinates, e.g. (1.5, 0.25) writes
            // [1.5,0.25].
            TypeSerializationHelper.AddCustomSerialization<PointFloat>(
               value =>
               {
                   if (value is PointFloat point)
                   {
                       return JsonConvert.SerializeObject(new[] { point.X, point.Y });
                   }
                   throw new ArgumentException("Value must be of type PointFloat.");
               },
                serialized =>
                {
                    // A JSON null gives (0, 0). Integer JSON such as [1,2] also reads, since
                    // Newtonsoft converts the numbers to float. Fewer than two elements throws.
                    var coords = JsonConvert.DeserializeObject<float[]>(serialized);
                    return new PointFloat(coords?[0] ?? 0, coords?[1] ?? 0);
                }
           );

            // PointFloat[]
            TypeSerializationHelper.AddCustomSerialization<PointFloat[]>(
                value =>
                {
                    if (value is PointFloat[] points)
                    {
                        // Writes nested float pairs, so the integer readers above cannot read this
                        // output back if any coordinate has a fraction.
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type PointFloat[].");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<float[][]>(serialized);
                    if (arrayOfCoords == null)
                    {
                        return Array.Empty<PointFloat>();
                    }
                    // Pairs are read by position; a short pair throws and extra values are
                    // ignored.
                    return arrayOfCoords.Select(pair => new PointFloat(pair[0], pair[1])).ToArray();
                }
            );

            // List<PointFloat>
            TypeSerializationHelper.AddCustomSerialization<List<PointFloat>>(
                value =>
                {
                    if (value is List<PointFloat> points)
                    {
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type List<PointFloat>.");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<float[][]>(serialized);
                    if (arrayOfCoords == null)
                    {
                        // Returns an empty List so a JSON null still matches List<PointFloat>.
                        return new List<PointFloat>();
                    }
                    return arrayOfCoords.Select(pair => new PointFloat(pair[0], pair[1])).ToList();
                }
            );

            // IList<PointFloat>
            TypeSerializationHelper.AddCustomSerialization<IList<PointFloat>>(
                value =>
                {
                    if (value is IList<PointFloat> points)
                    {
                        // Any IList is accepted on write, but a List<PointFloat> is what comes
                        // back on read.
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type IList<PointFloat>.");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<float[][]>(serialized);
                    if (arrayOfCoords == null)
                    {
                        return new List<PointFloat>();
                    }
                    // The concrete result type is List<PointFloat>, whatever list type was
                    // written.
                    return arrayOfCoords.Select(pair => new PointFloat(pair[0], pair[1])).ToList();
                }
            );

            // IEnumerable<PointFloat>
            TypeSerializationHelper.AddCustomSerialization<IEnumerable<PointFloat>>(
                value =>
                {
                    if (value is IEnumerable<PointFloat> points)
                    {
                        // The sequence is enumerated once here while building the array.
                        var arrayOfCoords = points.Select(p => new[] { p.X, p.Y }).ToArray();
                        return JsonConvert.SerializeObject(arrayOfCoords);
                    }
                    throw new ArgumentException("Value must be of type IEnumerable<PointFloat>.");
                },
                serialized =>
                {
                    var arrayOfCoords = JsonConvert.DeserializeObject<float[][]>(serialized);
                    if (arrayOfCoords == null)
                    {
                        return Array.Empty<PointFloat>();
                    }
                    // An array is returned, which satisfies IEnumerable<PointFloat>.
                    return arrayOfCoords.Select(pair => new PointFloat(pair[0], pair[1])).ToArray();
                }
            );
        }
    }
}
