/*
 * Static helpers used across the library: they turn images into Base64 text and back, rotate
 * images with GDI+, read typed values from a string-keyed parameter dictionary, list countries
 * from the framework's culture data and find the program's data folders. GetDataFolderPath is the
 * core of the folder logic. It stores the content and DMD paths it resolves in two static fields,
 * which ForceDataFolderPath can overwrite, and the temp, logo and public-folder helpers all go
 * through it. When nothing is stored yet, the base folder comes from the first source that gives
 * one: the registry, a ClientSettings.xml next to the assembly, a LocalSettings.json in the local
 * application data folder, or a fixed default.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ProdLib_Common
{
    public class CommonHelpers
    {
        public static bool EnableLogging = false;

        #region "Image/Base64string conversions"
        /// <summary>
        /// Returns the image as Base64 text of its bytes in the given format. It returns null when
        /// img is null or when drawing or saving throws, for example for a format GDI+ cannot
        /// encode.
        /// </summary>
        public static string ImageToBase64String(System.Drawing.Image img, System.Drawing.Imaging.ImageFormat imageformat)
        {
            System.ComponentModel.TypeConverter From_Byte_Converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(Bitmap));
            using (MemoryStream ms = new MemoryStream())
            {
                if (img != null)
                {
                    try
                    {
                        // Copying into a new Bitmap first means any source image type, such as a
                        // metafile, is saved from a plain bitmap, so the output bytes depend only
                        // on imageformat.
                        System.Drawing.Bitmap bm = new Bitmap(img); // itt "általánosítjuk" az imageformatját
                        bm.Save(ms, imageformat);
                        return Convert.ToBase64String(ms.ToArray());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reverses ImageToBase64String. A null or malformed string throws from
        /// Convert.FromBase64String, and an empty string decodes to zero bytes and gives null.
        /// Image.FromStream throws if the bytes are not in a format GDI+ can read.
        /// </summary>
        public static System.Drawing.Image Base64StringToImage(string base64string)
        {
            byte[] bytearray = Convert.FromBase64String(base64string);
            if (bytearray.Length > 0)
            {
                MemoryStream ms = new MemoryStream(bytearray);
                {
                    // GDI+ needs the source stream to stay open for the lifetime of an image read
                    // from a stream, so the stream is left open here.
                    Image image = Image.FromStream(ms);
                    return image;
                }
            }
            return null;
		}
		#endregion

		/// <summary>
		/// Rotates img clockwise by angleDegCW about its centre onto a new bitmap, which the caller
		/// owns. The canvas size follows the flags. With upsizeOk it grows to the rotated bounding
		/// box. With both flags false it keeps the old size and the picture is shrunk to fit. With
		/// only clipOk it keeps the old size and the corners are cut off.
		/// </summary>
		public static System.Drawing.Bitmap RotateImage(System.Drawing.Image img, float angleDegCW,
                                                bool upsizeOk, bool clipOk, System.Drawing.Color bgColor)
        {
            // Zero degrees skips drawing and returns a copy of the input.
            if (angleDegCW == 0) return (System.Drawing.Bitmap)img.Clone();
            int oldWd = img.Width;
            int oldHt = img.Height;
            int newWd = oldWd;
            int newHt = oldHt;
            float scaleFactor = 1f;
            if (upsizeOk || !clipOk)
            {
                double angleRad = angleDegCW * Math.PI / 180d;
                double cosAbs = Math.Abs(Math.Cos(angleRad));
                double sinAbs = Math.Abs(Math.Sin(angleRad));
                // Bounding box of the rotated rectangle. A 100×50 image at 90° has cos 0 and sin
                // 1, so the box is 50×100; at 45° both factors are about 0.707 and the box is
                // about 106×106.
                newWd = (int)Math.Round(oldWd * cosAbs + oldHt * sinAbs);
                newHt = (int)Math.Round(oldWd * sinAbs + oldHt * cosAbs);
            }
            if (!upsizeOk && !clipOk)
            {
                // Shrink factor that makes the rotated box fit the original canvas. The 100×50
                // image at 90° gives min(100/50, 50/100) = 0.5, so it is drawn 50×25 and turned
                // upright, 25 wide and 50 tall, inside the unchanged 100×50 canvas.
                scaleFactor = Math.Min((float)oldWd / newWd, (float)oldHt / newHt);
                newWd = oldWd;
                newHt = oldHt;
            }
            // Color's == operator also compares the named-colour state, so only Color.Transparent
            // selects the 32-bit ARGB format and leaves the canvas unfilled; a zero-alpha colour
            // made with FromArgb does not.
            System.Drawing.Bitmap newBmp = new System.Drawing.Bitmap(newWd, newHt,
                          (bgColor == System.Drawing.Color.Transparent)
                          ? System.Drawing.Imaging.PixelFormat.Format32bppArgb
                          : System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // Copying the source DPI keeps the physical size the same wherever the image is placed
            // by resolution.
            newBmp.SetResolution(img.HorizontalResolution, img.VerticalResolution);
            using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(newBmp))
            {
                gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                if (bgColor != System.Drawing.Color.Transparent) gfx.Clear(bgColor);

                // Currently (.NET thru 4.5), .RotateAt() appears to have the interpolation mode bug:
                // It overrides to low quality default (and overrides any of the above set values) &
                // ignores any alpha value in the given background color.
                // So, we will do a "manual" rotation here:
                gfx.TranslateTransform(newWd / 2f, newHt / 2f);
                // Graphics transforms are prepended by default, so each drawn point goes through
                // them in reverse order. It is first shifted so the source centre sits at the
                // origin, then rotated, then scaled, and finally moved to the canvas centre.
                if (scaleFactor != 1f) gfx.ScaleTransform(scaleFactor, scaleFactor);
                gfx.RotateTransform(angleDegCW);
                gfx.TranslateTransform(-oldWd / 2f, -oldHt / 2f);
                // Drawing at (0,0) through that transform centres the source on the canvas, and
                // whatever falls outside the canvas is clipped.
                gfx.DrawImage(img, 0, 0);
            }
            return newBmp;
        }		
		#region "Base64 encoding/decoding"
		/// <summary>
		/// Encodes the text as UTF-8 bytes and then as Base64, so "é" becomes two bytes before
		/// encoding. Base64Decode reverses this, and a null input throws.
		/// </summary>
		public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        //
        // Summary:
        //     Decodes a Unicode string that was encoded by using the System.Convert.ToBase64String(System.Byte[])
        //     method or that otherwise uses the same encoding scheme.
        //
        // Parameters:
        //   base64EncodedData:
        //     A string that contains the Base-64 encoding to be decoded.
        //
        // Returns:
        //     A string that contains the result of decoding the input string.
        //
        // Exceptions:
        //   T:System.ArgumentNullException:
        //     base64EncodedData is null
        //
        //   T:System.FormatException:
        //     The length of base64EncodedData, ignoring white space, is not zero or a multiple
        //     of 4. -or- The format of base64EncodedData is not valid. base64EncodedData contains
        //     a character that is not Base-64 encoding.
        public static string Base64Decode(string base64EncodedData)
        {
            // Bytes that are not valid UTF-8 become the replacement character instead of raising
            // an error.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
		#endregion

		/// <summary>
		/// Paraméter keresése a paraméterlistában. Ha nincs benne, defaultval-lal tér vissza.
		/// </summary>
		/// <param name="par"></param>
		/// <param name="name"></param>
		/// <param name="defaultval"></param>
		/// <returns></returns>
		#region "Parameterlist"
		public static string GetParameter(Dictionary<string, object> par, string name, string defaultval = "", string alt = "")
        {
            // Looks up name first. Only if name is absent and alt is non-empty does it try alt; in
            // every other case it returns defaultval. A null dictionary, null key or null stored
            // value throws inside the try, and the catch also returns defaultval.
            try
            {
                if (par.ContainsKey(name))
                {
                    // If name is present with a null value, the exception lands in the catch and
                    // alt is not tried.
                    return par[name].ToString();
                }
                else if (!string.IsNullOrEmpty(alt))
                {
                    if (par.ContainsKey(alt))
                    {
                        return par[alt].ToString();
                    }
                    else
                    {
                        return defaultval;
                    }
                }
                else
                {
                    return defaultval;
                }
            }
            catch
            {
                return defaultval;
            }
        }
        /// <summary>
        /// Uses the same lookup order as the string overload, but turns the value into text with
        /// the invariant culture and parses it back. A stored 2.5 or "2.5" gives 2.5, while "2,5"
        /// fails because NumberStyles.Float allows no group separators, so it returns defaultval. A
        /// name that is present but does not parse returns defaultval without trying alt.
        /// </summary>
        public static double GetParameter(Dictionary<string, object> par, string name, double defaultval = 0, string alt = "")
        {
            try
            {
                if (par.ContainsKey(name))
                {
                    // Parses with the invariant culture, so a dot is the decimal separator whatever
                    // the machine's locale.
                    if (double.TryParse(Convert.ToString(par[name], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double retval))
                    {
                        return retval;
                    }
                    else
                    {
                        return defaultval;
                    }
                }
                else if (!string.IsNullOrEmpty(alt))
                {
                    if (par.ContainsKey(alt))
                    {
                        if (double.TryParse(Convert.ToString(par[alt], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double retval))
                        {
                            return retval;
                        }
                        else
                        {
                            return defaultval;
                        }
                    }
                    else
                    {
                        return defaultval;
                    }
                }
                else
                {
                    return defaultval;
                }
            }
            catch
            {
                return defaultval;
            }
        }
        /// <summary>
        /// Uses the same lookup order, and the value counts as true only if its text is exactly
        /// "1", "true", "on" or "yes", matched case-sensitively. Any other text, including "True"
        /// from a boxed bool, "0" or "false", returns defaultval rather than false.
        /// </summary>
        public static bool GetParameter(Dictionary<string, object> par, string name, bool defaultval = false, string alt = "")
        {
            try
            {
                if (par.ContainsKey(name))
                {
                    string val = par[name].ToString();
                    if (val == "1" || val == "true" || val == "on" || val == "yes")
                    {
                        return true;
                    }
                    else
                    {
                        return defaultval;
                    }
                }
                else if (!string.IsNullOrEmpty(alt))
                {
                    if (par.ContainsKey(alt))
                    {
                        string val = par[alt].ToString();
                        if (val == "1" || val == "true" || val == "on" || val == "yes")
                        {
                            return true;
                        }
                        else
                        {
                            return defaultval;
                        }
                    }
                    else
                    {
                        return defaultval;
                    }
                }
                else
                {
                    return defaultval;
                }
            }
            catch
            {
                return defaultval;
            }
        }
        #endregion

		/// <summary>
		/// Builds one "EnglishName|XX" entry per region, such as "Hungary|HU", with the two-letter
		/// code after the pipe. The list is sorted with the current culture's default string
		/// comparer, so entries come out in country-name order.
		/// </summary>
		public static List<string> GetCountryList()
        {
            WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryList start");
            // ez itt visszaad egy stringlistát, elöl a 2-es országkóddal
            Dictionary<string, string> countries = GetCountryDictionary();
            WriteLogLine("ProdLib_Common.CommonHelpers: countries.Count=" + countries.Count);
            List<string> list = new List<string>();
            foreach (var row in countries)
            {
                WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryList: Key=" + row.Key + ", Value=" + row.Value);
                list.Add(row.Value + "|" + row.Key);
            }
            WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryList: list.Sort()");
            list.Sort();
            WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryList end");
            return list;
        }
        /// <summary>
        /// Maps two-letter ISO region codes to English region names by creating a RegionInfo for
        /// every installed specific culture. Several cultures can share a region (en-US and es-US
        /// both give US), so only the first one met adds the entry. A culture for which RegionInfo
        /// throws is skipped.
        /// </summary>
        public static Dictionary<string, string> GetCountryDictionary()
        {
            WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryDictionary start");
            // ez itt visszaad egy kulcs/érték párokat tartalmazó dictionary-t, kulcs: 2-es országkód, érték: ország neve
            Dictionary<string, string> countries = new Dictionary<string, string>();
            CultureInfo[] cultureinfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryDictionary: cultureinfos.Count=" + cultureinfos.Length);
            foreach (CultureInfo ci in cultureinfos)
            {
                WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryDictionary: LCID=" + ci.LCID);
                try
                {
                    RegionInfo ri = new RegionInfo(ci.Name);
                    WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryDictionary: TwoLetterISORegionName=" + ri.TwoLetterISORegionName);
                    WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryDictionary: EnglishName=" + ri.EnglishName);
                    if (!(countries.ContainsKey(ri.TwoLetterISORegionName)))
                        countries.Add(ri.TwoLetterISORegionName, ri.EnglishName);
                }
                catch { }
            }
            WriteLogLine("ProdLib_Common.CommonHelpers: GetCountryDictionary end");
            return countries;
        }

        #region "Logfájl"

        // A logging funkcióhoz:
        public static void WriteLogLine(string message, bool append = true, string filenamePrefix = "", bool forceLogWriting = false)
        {
        }

        /// <summary>
        /// Product "DMD" gives the DMD folder; "ProdLib" and any other value give the content
        /// folder.
        /// </summary>
        public static string GetPublicDataFolderPath(string manufacturer, string product)
        {
            // Első olvasásnál a hivatkozott product kell megadnunk
            if (product == "ProdLib") return GetDataFolderPath(EDataFolder.DF_CONTENT);
            else if (product == "DMD") return GetDataFolderPath(EDataFolder.DF_DMD);

            return GetDataFolderPath(EDataFolder.DF_CONTENT);
        }

        /// <summary>
        /// Overrides the path that GetDataFolderPath returns for the content or DMD folder, and
        /// ignores Temp and LogoImages. Passing "" clears the override, so the next lookup resolves
        /// the path again from its sources.
        /// </summary>
        public static void ForceDataFolderPath(string dataPath, EDataFolder df = EDataFolder.DF_CONTENT)
        {
            switch (df)
            {
                case EDataFolder.DF_CONTENT:
                    {
                        _contentFolderPath = dataPath;
                        break;
                    }
                case EDataFolder.DF_DMD:
                    {
                        _dmdFolderPath = dataPath;
                        break;
                    }
            }
        }
 
        /// <summary>
        /// Paths stored by GetDataFolderPath, where "" means not yet resolved or cleared. Both are
        /// process-wide statics shared by every caller.
        /// </summary>
        static string _contentFolderPath = "";
        static string _dmdFolderPath = "";
		/// <summary>
		/// Temp and LogoImages paths are built and created on each call; CreateDirectory also
		/// succeeds when the folder already exists. LogoImages calls this method again to resolve
		/// the content folder first. The content and DMD paths are returned from the stored fields
		/// when set. Otherwise they are built from a base folder, stored and returned without
		/// creating the directory.
		/// </summary>
		public static string GetDataFolderPath(EDataFolder df = EDataFolder.DF_CONTENT)
		{
			switch (df)
			{
				case EDataFolder.DF_CONTENT:
					if (_contentFolderPath != "") return _contentFolderPath;
					break;
				case EDataFolder.DF_DMD:
					if (_dmdFolderPath != "") return _dmdFolderPath;
					break;
				case EDataFolder.Temp:
					return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ProdLib")).FullName;
				case EDataFolder.LogoImages:
					return Directory.CreateDirectory(Path.Combine(GetDataFolderPath(EDataFolder.DF_CONTENT), "LogoImages")).FullName;
			}

			// The base folder is the first non-empty value from this list: HKLM data_path; the
			// centralized path in ClientSettings.xml, read only when that registry value is
			// missing; DataFolderPath in LocalSettings.json; default_data_path in HKCU, then in
			// HKLM; and finally %LOCALAPPDATA%\ProdLib.
			string basePath = null;
			string centrifiedPath = RegistryHelpers.ReadRegistryValue("hkey_local_machine\\SOFTWARE\\ProdLib\\ProdLib", "data_path", "") as string;
			if (!String.IsNullOrEmpty(centrifiedPath))
			{
				basePath = centrifiedPath;
			}
			else
			{
				string clientDatasetPath = GetClientSettingsDatasetPath();
				ClientSettings.ClientSettings clientSettings = new ClientSettings.ClientSettings();	
				// A read error is swallowed, and whatever rows are present are then checked. Only
				// the first Singles row counts, and only if UseCentralizedDataPath is set and true
				// and CentralizedDataPath is set.
				if (File.Exists(clientDatasetPath))
				{
					try
					{
						clientSettings.ReadXml(clientDatasetPath);
					}
					catch (Exception)
					{
					}
					if (clientSettings.Singles.Count > 0)
					{
						var single = clientSettings.Singles.First();
						if (!single.IsUseCentralizedDataPathNull() && single.UseCentralizedDataPath && !single.IsCentralizedDataPathNull())
						{
							basePath = single.CentralizedDataPath;
						}
					}
				}
			}
			if (basePath == null)
			{
				// 1. keresés a "felhasználó profiljában"
				// "%localappdata%\ProdLib\LocalSettings.json
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProdLib", "LocalSettings.json");
				if (File.Exists(path))
				{
					// Only DataFolderPath is taken from the JSON file; an empty value falls
					// through to the registry defaults.
					var localsettings = JsonHelpers.Deserialize<LocalSettings>(File.ReadAllText(path));
					if (localsettings != null)
					{
						if (!String.IsNullOrEmpty(localsettings.DataFolderPath))
						{
							basePath = localsettings.DataFolderPath;
						}
					}
				}
			}
			if (basePath == null)
			{
				// 2. Régebbi (Winforms) alkalmazások esetén a DefaultDataFolderPath keresése
				// user/hklm/... SOFTWARE\ProdLib\ProdLib\default_data_path
				string centrifiedDefaultPath = RegistryHelpers.ReadRegistryValue("hkey_current_user\\SOFTWARE\\ProdLib\\ProdLib", "default_data_path", "") as string;
				if (string.IsNullOrEmpty(centrifiedDefaultPath)) centrifiedDefaultPath = RegistryHelpers.ReadRegistryValue("hkey_local_machine\\SOFTWARE\\ProdLib\\ProdLib", "default_data_path", "") as string;
				if (!String.IsNullOrEmpty(centrifiedDefaultPath))
				{
					basePath = centrifiedDefaultPath;
				}
			}
			if (basePath == null)
			{
				// With no source configured, the content folder becomes
				// %LOCALAPPDATA%\ProdLib\ProdLib and the DMD folder %LOCALAPPDATA%\ProdLib\DMD.
				basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProdLib");
			}
			string path1 = "";
			// Appends the fixed subfolder name to the base and stores the result. A base of
			// D:\Data gives D:\Data\ProdLib for content and D:\Data\DMD for DMD.
			switch (df)
			{
				case EDataFolder.DF_CONTENT:
					{
						path1 = Path.Combine(basePath, "ProdLib");
						_contentFolderPath = path1;
						break;
					}
				case EDataFolder.DF_DMD:
					{
						path1 = Path.Combine(basePath, "DMD");
						_dmdFolderPath = path1;
						break;
					}
			}
			return path1;
		}

		/// <summary>
		/// Shape of LocalSettings.json, of which GetDataFolderPath reads only DataFolderPath.
		/// </summary>
		public class LocalSettings
		{
			public string ArchicadContentFolderPath { get; set; }
			public string DataFolderPath { get; set; }
			public string DefaultDataFolderPath { get; set; }
		}
		/// <summary>
		/// ClientSettings.xml is looked for beside the assembly that contains this class, not
		/// beside the host executable.
		/// </summary>
		public static string GetClientSettingsDatasetPath()
        {
            return FileHelpers.PathCombine(CommonHelpers.GetExecutingAssemblyFolder(), @"ClientSettings.xml");
        }

        public static string GetExecutingAssemblyFolder()
        {
            UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path).Replace('/', Path.DirectorySeparatorChar));
        }

        public static string GetCommonDocumentsFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        }

        /// <summary>
        /// Checks, ignoring case, whether langCode appears in a comma-separated list, trimming
        /// spaces around each item: "hu" against "en, HU,de" gives true. langCode itself is not
        /// trimmed, and an empty code or list gives false.
        /// </summary>
        public static bool IsLangExcludedFromLanguages(string langCode, string excludeFromLanguagesList)
        {
            if (!String.IsNullOrEmpty(langCode) && !String.IsNullOrEmpty(excludeFromLanguagesList))
            {
                string langCodeLow = langCode.ToLower();
                foreach (string exclLang in excludeFromLanguagesList.ToLower().Split(new char[] { ',' }))
                {
                    if (exclLang.Trim() == langCodeLow) return true;
                }
            }
            return false;
		}
		#endregion
		/// <summary>
		/// Several names share one value: Main, Common, ProductionLibrary and the rest equal
		/// DF_CONTENT, and DMD and PublicDMDFolder equal DF_DMD. Code that switches on the value
		/// therefore sees only four distinct cases.
		/// </summary>
		public enum EDataFolder
		{
			DF_CONTENT = 0,
			DF_DMD = 1,
			Temp = 2,
			LogoImages = 3,
			SolriTia = DF_CONTENT,
			ProductionLibrary = DF_CONTENT,
			Main = DF_CONTENT,
			MainDataFolder = DF_CONTENT,
			Machine = DF_CONTENT,
			Common = DF_CONTENT,
			DMD = DF_DMD,
			PublicDMDFolder = DF_DMD
		}
	}
}
