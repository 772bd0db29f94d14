/*
 * Describes a firmware image as an immutable value: product name, a version in fixed NN.NN.NN
 * form, release date and a source name (Quarevik fills in the port name). Instances order by
 * version number and then by release date. The parameterless constructor yields a placeholder that
 * IsDefined reports as undefined and ToString prints as just its name.
 */
using System;

namespace CaldeNex.Model
{
    public class FirmwareInfo : IComparable<FirmwareInfo>, IComparable
    {
        private string productName;
        private string version;
        private DateTime releaseDate;
        private string sourceName;

        public string ProductName
        {
            get
            {
                return productName;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
        }

        public DateTime ReleaseDate
        {
            get
            {
                return releaseDate;
            }
        }

        public string SourceName
        {
            get
            {
                return sourceName;
            }
        }

        public FirmwareInfo()
        {
            productName = "Unknown";
            version = "00.00.00";
            releaseDate = new DateTime();
            sourceName = "";
        }

        /// <summary>
        /// Throws on a null name or version, and on any version not in the eight-character NN.NN.NN
        /// form. sourceName is stored as given.
        /// </summary>
        public FirmwareInfo(string productName, string version, DateTime releaseDate, string sourceName = "")
        {
            if (productName == null)
            {
                throw new ArgumentNullException("productName");
            }

            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (!IsValidVersion(version))
            {
                throw new ArgumentException("version");
            }

            this.productName = productName;
            this.version = version;
            this.releaseDate = releaseDate;
            this.sourceName = sourceName;
        }

        /// <summary>
        /// Only the name and version are checked, so an instance built with those placeholder
        /// values and a real date still counts as undefined.
        /// </summary>
        public bool IsDefined()
        {
            if( productName == "Unknown" && version == "00.00.00")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts exactly two digits, a dot, two digits, a dot and two digits, e.g. "01.02.03";
        /// "1.02.03" fails on length. The version must not be null, because it is turned into a
        /// char array before any check.
        /// </summary>
        public static bool IsValidVersion(string version)
        {
            char[] chars = version.ToCharArray();

            if( version.Length != 8) return false;
            if( !Char.IsDigit(chars[0])) return false;
            if( !Char.IsDigit(chars[1])) return false;
            if( chars[2] != '.') return false;
            if (!Char.IsDigit(chars[3])) return false;
            if (!Char.IsDigit(chars[4])) return false;
            if (chars[5] != '.') return false;
            if (!Char.IsDigit(chars[6])) return false;
            if (!Char.IsDigit(chars[7])) return false;
            
            return true;
        }

        public int CompareTo(object obj)
        {
            FirmwareInfo fi = obj as FirmwareInfo;
            return this.CompareTo(fi);
        }
        
        /// <summary>
        /// Compares the versions as integers and falls back to the release date only on a tie. For
        /// example, 01.02.03 (10203) against 01.01.99 (10199) gives 1 whatever the dates are.
        /// </summary>
        public int CompareTo(FirmwareInfo other)
        {
            int result;
            
            int v1 = versionToInt();
            int v2 = other.versionToInt();

            if (v1 > v2)
            {
                result = 1;
            }
            else if (v1 < v2)
            {
                result = -1;
            }
            else
            {
                result = 0;
            }

            if (result == 0)
            {
                result = DateTime.Compare(this.releaseDate, other.releaseDate);               
            }

            return result;
        }

        /// <summary>
        /// Version and date are appended only when they differ from the placeholders, giving "name
        /// version, label: date" or just the name for a default instance. The label comes from the
        /// translation strings and the date uses the current culture's short format.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;

            result += this.productName;

            if (version != "00.00.00")
            {
                result += " " + this.version;
            }

            if (this.releaseDate != new DateTime())
            {
                result += ", " + CaldeNex.Translations.Strings.Text_ReleaseDate+": ";
                result += this.releaseDate.ToShortDateString();
            }

            return result;
        }

        /// <summary>
        /// Relies on the validated layout: digits at positions 0-1, 3-4 and 6-7 become M1*10000 +
        /// M2*100 + M3. So "12.34.56" gives 123456, and ordering by this number matches ordering
        /// field by field.
        /// </summary>
        private int versionToInt()
        {
            int M1 = int.Parse(version.Substring(0, 2));
            int M2 = int.Parse(version.Substring(3, 2));
            int M3 = int.Parse(version.Substring(6, 2));

            return (M1 * 10000) + (M2 * 100) + M3;
        }
    }
}
