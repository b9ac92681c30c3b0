/*
 * Decodes raw integer readings from a power quality analyser into currents, where a type code sets
 * the scale, sign and AC/DC kind. CurrentWithPrefix turns a value and type into a number in
 * milliamps. CurrentToStringWithUnit turns the same pair into display text in mA or A, so the two
 * case tables must stay in step. ConvertBytesToFloatsFast reads a byte range as 32-bit floats.
 * CRC16 computes the Modbus RTU style CRC-16 and checks it against the last two bytes of a frame.
 */
using System;

namespace Power_Quality_Analyser;

    internal class Utils
    {
        /// <summary>
        /// Every case gives milliamps: mA types are only divided, and A types are divided and then
        /// multiplied by 1000. Example: value 1234 with type 5 is 1234/100 = 12.34, times 1000 =
        /// about 12340 mA. CurrentToStringWithUnit shows the same reading as "AC 12.34A". The
        /// division is done in float, so results carry float rounding.
        /// </summary>
        public static double CurrentWithPrefix(int value, int type)
        {
            double tmp = value;
            switch (type)
            {
                case 1: tmp = Math.Round(value / 100f, 2); break;
                case 2: tmp = Math.Round(value / 100f, 2); break;
                case 3: tmp = Math.Round(value / 10f, 1); break;
                case 4: tmp = Math.Round(value / 10f, 1); break;
                case 5: tmp = Math.Round(value / 100f, 2) * 1000f; break;
                case 6: tmp = Math.Round(value / 100f, 2) * 1000f; break;
                case 7: tmp = Math.Round(value / 10f, 1) * 1000f; break;
                case 8: tmp = Math.Round(value / 10f, 1) * 1000f; break;
                case 10: tmp = Math.Round(value / 1000f, 3); break;
                case 11: tmp = Math.Round(value / 1000f, 3) * 1000f; break;
                // Types 12, 16 and 20 are whole amps, so there is no division: value 5 gives 5000.
                case 12: tmp = value * 1000; break;
                case 13: tmp = Math.Round(value / 10f, 1) * 1000f; break;
                case 14: tmp = Math.Round(value / 10f, 1) * 1000f; break;
                case 15: tmp = Math.Round(value / 10f, 1) * 1000f; break;
                case 16: tmp = value * 1000; break;
                // For negative DC types the minus sign comes from the type, not from value, to
                // match the "DC -" prefix in CurrentToStringWithUnit.
                case 17: tmp = -Math.Round(value / 10f, 1) * 1000f; break;
                case 18: tmp = -Math.Round(value / 10f, 1) * 1000f; break;
                case 19: tmp = -Math.Round(value / 10f, 1) * 1000f; break;
                case 20: tmp = -value * 1000; break;
                case 21: tmp = value; break;
                case 22: tmp = Math.Round(value / 100f, 2) * 1000f; break;
                case 23: tmp = -value; break;
                case 24: tmp = -Math.Round(value / 100f, 2) * 1000f; break;
                case 25: tmp = Math.Round(value / 10f, 1); break;
                case 26: tmp = -Math.Round(value / 10f, 1); break;
                // Type 9 is shown as "OL" and returns the raw value unscaled. An unknown type
                // returns NaN, where the string method gives "Error".
                case 9: break;
                default: tmp = double.NaN; break;
            }
            return tmp;
        }
        /// <summary>
        /// Formats use the current culture, so the decimal separator may be a comma.
        /// </summary>
        public static string CurrentToStringWithUnit(int value, int type)
        {
            string convvalue = "";
            switch (type)
            {
                case 1:
                    convvalue = "AC " + (value / 100f).ToString("0.00") + "mA"; break;
                case 2:
                    convvalue = "AC " + (value / 100f).ToString("0.00") + "mA"; break;
                case 3:
                    convvalue = "AC " + (value / 10f).ToString("0.0") + "mA"; break;
                case 4:
                    convvalue = "AC " + (value / 10f).ToString("0.0") + "mA"; break;
                case 5:
                    convvalue = "AC " + (value / 100f).ToString("0.00") + "A"; break;
                case 6:
                    convvalue = "AC " + (value / 100f).ToString("0.00") + "A"; break;
                case 7:
                    convvalue = "AC " + (value / 10f).ToString("0.0") + "A"; break;
                case 8:
                    convvalue = "AC " + (value / 10f).ToString("0.0") + "A"; break;
                case 9:
                    convvalue = "OL"; break;
                case 10:
                    convvalue = "AC " + (value / 1000f).ToString("0.000") + "mA"; break;
                case 11:
                    convvalue = "AC " + (value / 1000f).ToString("0.000") + "A"; break;
                case 12:
                    // The "000" format pads to three digits: value 5 shows "AC 005A".
                    convvalue = "AC " + value.ToString("000") + "A"; break;
                case 13:
                    convvalue = "DC " + (value / 10f).ToString("0.0") + "A"; break;
                case 14:
                    convvalue = "DC " + (value / 10f).ToString("0.0") + "A"; break;
                case 15:
                    convvalue = "DC " + (value / 10f).ToString("0.0") + "A"; break;
                case 16:
                    convvalue = "DC " + value.ToString("000") + "A"; break;
                case 17:
                    convvalue = "DC -" + (value / 10f).ToString("0.0") + "A"; break;
                case 18:
                    convvalue = "DC -" + (value / 10f).ToString("0.0") + "A"; break;
                case 19:
                    convvalue = "DC -" + (value / 10f).ToString("0.0") + "A"; break;
                case 20:
                    convvalue = "DC -" + value.ToString("000") + "A"; break;
                case 21:
                    convvalue = "DC +" + value.ToString("000") + "mA"; break;
                case 22:
                    convvalue = "DC +" + (value / 100f).ToString("0.00") + "A"; break;
                case 23:
                    convvalue = "DC -" + value.ToString("000") + "mA"; break;
                case 24:
                    convvalue = "DC -" + (value / 100f).ToString("0.00") + "A"; break;
                case 25:
                    convvalue = "DC +" + (value / 10f).ToString("0.0") + "mA"; break;
                case 26:
                    convvalue = "DC -" + (value / 10f).ToString("0.0") + "mA"; break;
                default:
                    convvalue = "Error"; break;
            }
            return convvalue;
        }
        /// <summary>
        /// Copies raw bytes, in the machine's byte order, into floats: start 2 and length 8 fill
        /// two floats from bytes 2 through 9. A range past the array's end makes Buffer.BlockCopy
        /// throw ArgumentException.
        /// </summary>
        public static float[] ConvertBytesToFloatsFast(byte[] byteArray, int start, int length)
        {
            if (byteArray == null)
                throw new ArgumentNullException(nameof(byteArray));

            if (length % 4 != 0)
                throw new ArgumentException("Byte array length must be a multiple of 4.");

            if (length == 0)
                return Array.Empty<float>();

            float[] floats = new float[length / 4];
            Buffer.BlockCopy(byteArray, start, floats, 0, length);
            return floats;
        }
    }

    internal class CRC16
    {
        /// <summary>
        /// Starts at 0xFFFF and uses the reflected polynomial 0xA001. It covers the bytes from
        /// begin up to the last two, which are left out as the checksum's place. It returns the
        /// checksum low byte first and does not write it into data. If begin is at or past
        /// data.Length - 2, it returns FF FF.
        /// </summary>
        public static byte[] AddCRC(byte[] data, int begin)
        {
            var crc = (UInt16)0xFFFF;
            {
                for (var i = begin; i < data.Length - 2; ++i)
                {
                    crc ^= data[i];

                    for (var j = 0; j < 8; j++)
                    {
                        if ((crc & 0x0001) != 0)
                        {
                            crc = (ushort)((crc >> 1) ^ 0xA001);
                        }
                        else
                        {
                            crc >>= 1;
                        }
                    }
                }
                return new byte[] {
                (byte)(crc & 0xff),
                (byte)(crc >> 8 & 0xff),
            };
            }
        }

        /// <summary>
        /// The first four bytes are outside the checked range. The last two bytes must hold the low
        /// byte and then the high byte. An array shorter than two bytes throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static bool CheckedCRC(byte[] data)
        {
            var crc = AddCRC(data, 4);
            if (crc is not null && crc[0] == data[data.Length - 2] && crc[1] == data[data.Length - 1])
            {
                return true;
            }
            return false;
        }
    }
