/*
 * Reads and writes RES height-map files, which hold a fixed 256-byte binary header followed by a
 * grid of samples, and converts between that file form and Graphing._3DPlotData. LoadFile marshals
 * the header into ResFileHeader_V4, checks the grid size against the bytes left, and turns DBL or
 * I16 samples into doubles. SaveFile always writes the samples back as DBL. The converters copy
 * only grid size, type, algorithm, pixel sizes, unit and min/max, so other header fields are lost
 * on a round trip through _3DPlotData.
 */
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;

namespace AppearanceElementsApp.Backend.Data_Management
{
    /// <summary>
    /// Static class for saving and loading RES files
    /// </summary>
    class ResFileManager
    {
        #region Header Data Types
        /// <summary>
        /// Pack = 1 removes padding and Size = 256 fixes the marshalled size, so the field order
        /// here is exactly the byte order of the file header. Adding, removing or reordering fields
        /// shifts every later value read from disk.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 256)]
        public struct ResFileHeader_V4
        {
            public int NumericType;
            public int Columns;
            public int Lines;
            public int Reserved1;
            public int Reserved2;
            public int HeaderVersion;         // Required for our purposes to access additional metadata and measurement type
            public double PixelSizeX;
            public double PixelSizeY;
            public int Reserved3;            // some filler space
            public int ManualScale;          // Required to access minimum and maximum observed values
            public int MinValue;
            public int MaxValue;
            public double ConversionFactor;
            public int Maskable;            // some filler space
            public int PaletteIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] SurfDataType;     // some filler space
            public float DataUnit;          // Unit of the result. float 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] DateAndTimeMeas;  // Measurement time. t_DateTimeField
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] SurfaceName;      // some filler space
            public int MeasurementType;
            public int AlgoType;            // Selects the correct Height Marker. merray
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public char[] Empty;
            public double Finesse;          // some filler space
            public int Representation;      // some filler space
        }
        /// <summary>
        /// These are the codes stored in the header's NumericType field. LoadFile accepts only DBL
        /// and I16 and rejects the rest with a warning.
        /// </summary>
        public enum NumericType
        {
            U8 = 1,
            I8 = 2,
            I16 = -2,
            U16 = -3,
            I32 = -4,
            U32 = -5,
            SGL = -6,
            DBL = -7,
        }
        #endregion

        #region Read and Write
        /// <summary>
        /// In-memory form of a loaded file. MinValue and MaxValue here are doubles computed from
        /// the samples, separate from the integer fields in the header.
        /// </summary>
        public struct ResFileData
        {
            public ResFileHeader_V4 Header;
            public double MinValue;
            public double MaxValue;
            public double[] HeightData;
        }
        #endregion

        #region Read File

        /// <summary>
        /// Returns null after showing a warning dialog when the type is unsupported or any
        /// exception occurs, such as a missing file, a short header or bad dimensions; exceptions
        /// are also logged. An empty grid ends the same way, because Min on an empty array throws.
        /// </summary>
        public static ResFileData? LoadFile(string filePath)
        {
            try
            {
                var resFileData = new ResFileData();

                // Open and read the Binary file.
                using (BinaryReader br = new BinaryReader(File.Open(filePath, FileMode.Open)))
                {
                    // Pin the file to RAM then import header data and convert to header data class
                    var headerBytes = br.ReadBytes(Marshal.SizeOf(typeof(ResFileHeader_V4)));
                    // A file shorter than 256 bytes cannot hold a header, and this check keeps
                    // PtrToStructure from reading beyond the array.
                    if (headerBytes.Length < Marshal.SizeOf(typeof(ResFileHeader_V4)))
                        throw new InvalidDataException("Res file header is incomplete.");
                    var handle = GCHandle.Alloc(headerBytes, GCHandleType.Pinned);
                    if (Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(ResFileHeader_V4)) is ResFileHeader_V4 resFileHeader)
                    {
                        resFileData.Header = resFileHeader;
                        handle.Free();
                    } 
                    else
                    {
                        return null;
                    }

                    // Setup empty data storage
                    int bytesPerSample = resFileHeader.NumericType == (int)NumericType.DBL ? sizeof(double)
                        : resFileHeader.NumericType == (int)NumericType.I16 ? sizeof(short) : 0;
                    // The product is computed as long so that large Columns × Lines values cannot
                    // wrap. For example, 100 columns × 50 lines of I16 need 10,000 bytes after the
                    // header, and the file is rejected if fewer remain. For unsupported types
                    // bytesPerSample is 0, so the size check is skipped and the type branch below
                    // returns null.
                    long sampleCount = (long)resFileHeader.Columns * resFileHeader.Lines;
                    if (resFileHeader.Columns < 0 || resFileHeader.Lines < 0
                        || (bytesPerSample > 0 && sampleCount > Math.Min(br.BaseStream.Length - br.BaseStream.Position, Array.MaxLength) / bytesPerSample))
                        throw new InvalidDataException("Res file dimensions do not match the file content.");

                    resFileData.HeightData = new double[bytesPerSample > 0 ? sampleCount : 0];
                    byte[] arroftemp;

                    // Process dbl data
                    if (resFileHeader.NumericType == (int)NumericType.DBL)
                    {
                        // The size check above keeps this int product within range. BlockCopy
                        // reinterprets the raw bytes as doubles in the machine's byte order.
                        arroftemp = br.ReadBytes(resFileHeader.Columns * resFileHeader.Lines * 8);
                        Buffer.BlockCopy(arroftemp, 0, resFileData.HeightData, 0, arroftemp.Length);
                    }
                    // Max likely case for optomap
                    else if (resFileHeader.NumericType == (int)NumericType.I16)
                    {
                        int index = 0;

                        arroftemp = br.ReadBytes(resFileHeader.Columns * resFileHeader.Lines * 2);

                        // Each two bytes become one short in the machine's byte order and are
                        // scaled into real units. For example, a raw value of 200 with a
                        // conversion factor of 0.5 is stored as 100.0.
                        for (int i = 0; i + 1 < arroftemp.Length; i = i + 2)
                        {
                            short s = BitConverter.ToInt16(arroftemp, i);

                            resFileData.HeightData[index++] = s * resFileHeader.ConversionFactor;
                        }
                        // The stored values are already scaled, so the factor is reset to 1 and
                        // the header matches the data it now accompanies.
                        resFileData.Header.ConversionFactor = 1;
                    }
                    else
                    {
                        Ioc.Resolve<IDialogService>().ShowMessageBox("LOC_Warning", "LOC_Numeric_Type_Not_Supported", MessageBoxImage.Warning);
                        return null;
                    }

                    // Finalize and return Res File Data
                    resFileData.MinValue = resFileData.HeightData.Min();
                    resFileData.MaxValue = resFileData.HeightData.Max();

                    return resFileData;
                }
            }
            catch(Exception ex)
            {
                RLog.Error(ex, "Unable to load res file {filePath}.", filePath);
                Ioc.Resolve<IDialogService>().ShowMessageBox("LOC_Warning", "LOC_Error_Unable_To_Load_Res_File", MessageBoxImage.Warning);
                return null;
            }
        }
        #endregion

        #region Converters

        /// <summary>
        /// Each double sample is narrowed to float, so precision beyond float is lost. Rows is
        /// taken from the header's Lines.
        /// </summary>
        public static Graphing._3DPlotData Convert_ResFile_To_3DPlotData(ResFileData resFile)
        {
            // Convert data to height data
            var newPlotData = new Graphing._3DPlotData(resFile.HeightData.Select(p => (float)p).ToArray());

            #region Save Parameters
            newPlotData.Columns = resFile.Header.Columns;
            newPlotData.Rows = resFile.Header.Lines;
            newPlotData.NumericType = resFile.Header.NumericType;
            newPlotData.AlgoType = resFile.Header.AlgoType;
            newPlotData.PixelSizeX = resFile.Header.PixelSizeX;
            newPlotData.PixelSizeY = resFile.Header.PixelSizeY;
            newPlotData.MinValue = resFile.MinValue;
            newPlotData.MaxValue = resFile.MaxValue;
            newPlotData.DataUnit = resFile.Header.DataUnit;
            #endregion
            return newPlotData;
        }

        /// <summary>
        /// Builds a fresh header with only these fields set. Reserved fields, the conversion
        /// factor, the date, the name and the other fields stay at their defaults (zero or null),
        /// and a null AlgoType becomes 0.
        /// </summary>
        public static ResFileData Convert_3DPlotData_To_ResFile(Graphing._3DPlotData plotData)
        {
            ResFileData resFileData = new ResFileData();

            resFileData.HeightData = plotData.HeightData.Select(p => (double)p).ToArray();

            resFileData.Header.AlgoType = plotData.AlgoType.GetValueOrDefault();
            resFileData.Header.Columns = plotData.Columns;
            resFileData.Header.Lines = plotData.Rows;
            resFileData.Header.NumericType = plotData.NumericType;
            resFileData.Header.PixelSizeX = plotData.PixelSizeX;
            resFileData.Header.PixelSizeY = plotData.PixelSizeY;
            resFileData.Header.DataUnit = plotData.DataUnit;
            resFileData.MinValue = plotData.MinValue;
            resFileData.MaxValue = plotData.MaxValue;

            return resFileData;
        }
        #endregion

        #region Write File
        /// <summary>
        /// Writes 256 header bytes and then HeightData.Length doubles, the layout LoadFile expects.
        /// NumericType is forced to DBL because the samples are always written as 8-byte doubles.
        /// ResFileData is passed by value, so the caller's header is not changed. FileMode.Create
        /// overwrites any existing file.
        /// </summary>
        public static void SaveFile(string filePath, ResFileData resFileData)
        {
            using (BinaryWriter outfile = new BinaryWriter(File.Open(filePath, FileMode.Create)))
            {
                // Copy header data to RAM
                byte[] arrayForHeader = new byte[256];
                var handle = GCHandle.Alloc(arrayForHeader, GCHandleType.Pinned);
                resFileData.Header.NumericType = (int)NumericType.DBL;
                Marshal.StructureToPtr(resFileData.Header, handle.AddrOfPinnedObject(), true);
                handle.Free();

                // Add header to file
                outfile.Write(arrayForHeader);

                // Add data to file
                var arrayForHeightData = new byte[resFileData.HeightData.Length * 8];
                Buffer.BlockCopy(resFileData.HeightData, 0, arrayForHeightData, 0, arrayForHeightData.Length);

                outfile.Write(arrayForHeightData);
            }
        }
        #endregion
    }
}
