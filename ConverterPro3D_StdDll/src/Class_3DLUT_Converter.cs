using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ConverterPro1D_StdDll;

namespace ConverterPro3D_StdDll
{
    public struct CUBE_3DLUT_PARA
    {
        public STR_STR title;
        public STR_INT lutSize;
    }

    public class Class_3DLUT_Converter
    {
        private CUBE_3DLUT_PARA cubePara;
        // One row a point in .cube order (red fastest, then green, then blue): R, G, B.
        private double[][] cubeTable;

        /// <summary>
        /// Reads a .cube 3D-LUT of any size; false when it can't be read, is a 1D-LUT, has no
        /// LUT_3D_SIZE of 2 or more, or doesn't hold N x N x N data lines.
        /// </summary>
        public bool LoadCubeAny(string fileName)
        {
            String[] fileContent;
            try
            {
                fileContent = File.ReadAllLines(fileName);
            }
            catch (Exception)
            {
                return false;
            }

            CUBE_3DLUT_PARA para = new CUBE_3DLUT_PARA();
            para.title.key = "TITLE";
            para.lutSize.key = "LUT_3D_SIZE";
            List<double[]> table = new List<double[]>();

            foreach (String line in fileContent)
            {
                String s = line.Trim();
                if (s == "" || s.StartsWith("#"))
                {
                    continue;
                }

                String[] strArray = s.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (strArray[0] == para.title.key)
                {
                    para.title.val = s.Substring(para.title.key.Length).Trim().Trim('"');
                }
                else if (strArray[0] == "LUT_1D_SIZE")
                {
                    return false;
                }
                else if (strArray[0] == para.lutSize.key && strArray.Length > 1)
                {
                    int.TryParse(strArray[1], out para.lutSize.val);
                }
                else if (strArray.Length == 3)
                {
                    // Other keyword lines (DOMAIN_MIN, DOMAIN_MAX, ...) are passed over.
                    double[] rgb = new double[3];
                    bool isData = true;
                    for (int c = 0; c < 3; c++)
                    {
                        isData &= double.TryParse(strArray[c], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out rgb[c]);
                    }
                    if (isData)
                    {
                        table.Add(rgb);
                    }
                }
            }

            int n = para.lutSize.val;
            if (n < 2 || table.Count != n * n * n)
            {
                return false;
            }

            cubeTable = table.ToArray();
            cubePara = para;
            return true;
        }

        public CUBE_3DLUT_PARA GetCubeAnyPara()
        {
            return cubePara;
        }

        /// <summary>
        /// Writes the loaded cube resampled to 33 points: 32 bytes long title, 16 bytes short
        /// title, colour spaces and curves (one byte each), then R, G, B as 16-bit little-endian.
        /// A path ending in .zip gets a ZIP archive holding the same bytes as one .bin entry.
        /// </summary>
        public bool ConvertToCube33Bin(string filePath, string longTitle, string shortTitle, int iCsIn, int iCsOut, int iCurveIn, int iCurveOut, ref string strError)
        {
            try
            {
                byte[] data = new byte[52 + 33 * 33 * 33 * 6];
                PutTitle(data, 0, longTitle, 31);
                PutTitle(data, 32, shortTitle, 14);
                data[48] = (byte)iCsIn;
                data[49] = (byte)iCsOut;
                data[50] = (byte)iCurveIn;
                data[51] = (byte)iCurveOut;

                // Grid point k of 0..32 lies at source position k * (N - 1) / 32.
                int n = cubePara.lutSize.val;
                int[] pos = new int[33];
                double[] frac = new double[33];
                for (int k = 0; k < 33; k++)
                {
                    double p = k * (n - 1) / 32.0;
                    pos[k] = Math.Min((int)p, n - 2);
                    frac[k] = p - pos[k];
                }

                int offset = 52;
                for (int b = 0; b < 33; b++)
                {
                    for (int g = 0; g < 33; g++)
                    {
                        for (int r = 0; r < 33; r++)
                        {
                            for (int c = 0; c < 3; c++)
                            {
                                // Trilinear: the eight source points around the grid point.
                                double val = 0;
                                for (int corner = 0; corner < 8; corner++)
                                {
                                    int dr = corner & 1;
                                    int dg = (corner >> 1) & 1;
                                    int db = corner >> 2;
                                    double weight = (dr == 1 ? frac[r] : 1 - frac[r]) * (dg == 1 ? frac[g] : 1 - frac[g]) * (db == 1 ? frac[b] : 1 - frac[b]);
                                    val += weight * cubeTable[(pos[r] + dr) + (pos[g] + dg) * n + (pos[b] + db) * n * n][c];
                                }
                                ushort u16 = (ushort)Math.Round(Math.Min(Math.Max(val, 0.0), 1.0) * 65535.0);
                                data[offset++] = (byte)(u16 & 0xFF);
                                data[offset++] = (byte)(u16 >> 8);
                            }
                        }
                    }
                }

                if (filePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                    using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
                    using (Stream entry = zip.CreateEntry(Path.GetFileNameWithoutExtension(filePath) + ".bin").Open())
                    {
                        entry.Write(data, 0, data.Length);
                    }
                }
                else
                {
                    File.WriteAllBytes(filePath, data);
                }
            }
            catch (Exception e)
            {
                strError = e.Message;
                return false;
            }

            return true;
        }

        // ASCII title cut to maxLength characters; the rest of its field stays zero.
        private void PutTitle(byte[] data, int offset, string title, int maxLength)
        {
            string str = title.Length > maxLength ? title.Substring(0, maxLength) : title;
            Encoding.ASCII.GetBytes(str, 0, str.Length, data, offset);
        }
    }
}
