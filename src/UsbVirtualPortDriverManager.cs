/*
 * Manages the Windows driver for one USB device, matched through the text USB\VID_xxxx&PID_yyyy
 * built from its vendor and product IDs. Installing copies a caller-given .inf into the system
 * through SetupApi. Removing takes out the first present device with a matching hardware ID and
 * uninstalls every oem*.inf under %SystemRoot%\inf that mentions the ID. The installed flag is
 * cached in a three-value state: CheckDriver rescans and sets it, IsDriverInstalled reuses it, and
 * InstallDriver and RemoveDriver reset it so the next query rescans. Failures come back as boolean
 * returns plus a lastError text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using WinApiNet;

namespace CaldeNex
{
   public class UsbVirtualPortDriverManager
   {
      /// <summary>
      /// Undefined means no scan has run since construction or since the last install or remove;
      /// the other two values cache the outcome of CheckDriver.
      /// </summary>
      enum States { Undefined, Installed, Uninstalled };

      string vid, pid;
      States state;
      /// <summary>
      /// Message from the last InstallDriver or RemoveDriver; empty means nothing was recorded. Two
      /// RemoveDriver messages are joined by CRLF.
      /// </summary>
      string lastError;

      // ---------------------
      // PROPERTIES
      // ---------------------

      public string VID
      {
         get { return vid; }
      }

      public string PID
      {
         get { return pid; }
      }

      // ---------------------
      // INTERFACE FUNCTIONS
      // ---------------------

      public UsbVirtualPortDriverManager(ushort vid, ushort pid)
      {
         // IDs become four uppercase hex digits, e.g. vid 0x4D8 gives "04D8", to match the
         // VID_/PID_ text in .inf files and hardware IDs.
         this.vid = Convert.ToString(vid, 16).ToUpper().PadLeft(4, '0');
         this.pid = Convert.ToString(pid, 16).ToUpper().PadLeft(4, '0');
         this.state = States.Undefined;
         this.lastError = string.Empty;
      }

      public bool IsDriverInstalled()
      {
         if (this.state == States.Installed)
         {
            return true;
         }
         else if (this.state == States.Uninstalled)
         {
            return false;
         }
         else
         {
            // Only the first call, or the first one after an install or remove, pays for reading
            // every oem*.inf file.
            return this.CheckDriver();
         }
      }

      public bool CheckDriver()
      {
         string searchText = string.Format("USB\\VID_{0}&PID_{1}", this.vid, this.pid);
         List<string> fileList = searchOEMInfFileNamesByText(searchText);
         // Finding the ID in any oem*.inf counts as installed; only files are checked, so the
         // device itself need not be present.
         if (fileList.Count > 0)
         {
            this.state = States.Installed;
            return true;
         }
         else
         {
            this.state = States.Uninstalled;
            return false;
         }
      }

      public bool InstallDriver(string infFileName)
      {
         this.lastError = string.Empty;
         // Resetting the cache means a later IsDriverInstalled rescans instead of reporting an old
         // result, even when this call fails.
         this.state = States.Undefined;

         if (File.Exists(infFileName))
         {
            string searchText = string.Format("USB\\VID_{0}&PID_{1}", this.vid, this.pid);
            string fileContent = File.ReadAllText(infFileName);
            // The .inf must mention this manager's own VID/PID text, so an .inf for another device
            // is refused before SetupApi is called.
            if (fileContent.Contains(searchText))
            {
               uint result = 0;
               // Success is judged only by the returned bool; the result out-value is not
               // inspected.
               bool isOk = SetupApi.SetupCopyOEMInf(infFileName, "", SetupApi.SPOST.SPOST_NONE, 0x00000008, null, 0, out result, null);
               if (!isOk)
               {
                  this.lastError = "InstallDriver() error: function 'SetupCopyOEMInf' failed";
               }
               return isOk;
            }
            else
            {
               this.lastError = "InstallDriver() error: invalid .inf file";
            }
         }
         else
         {
            this.lastError = "InstallDriver() error: file does not exist";
         }
         return false;
      }

      public bool RemoveDriver()
      {
         this.lastError = string.Empty;
         this.state = States.Undefined;

         string searchText = string.Format("USB\\VID_{0}&PID_{1}", this.vid, this.pid);
         bool result = true;

         // removeDevice also returns false when no device matches, so this counts only as a
         // warning; the return value depends on the .inf removal alone.
         if (!removeDevice(searchText))
         {
            this.lastError = "RemoveDriver() warning: unable to remove device";
         }

         if (!removeOemInfFile(searchText))
         {
            if (this.lastError != string.Empty)
            {
               this.lastError += "\r\n";
            }
            this.lastError += "RemoveDriver() error: unable to remove .inf file";
            result = false;
         }

         return result;
      }

      // ---------------------
      // INTERFACE FUNCTIONS
      // ---------------------

      public void ClearLastError()
      {
         this.lastError = string.Empty;
      }

      public string GetLastError()
      {
         // A new string instance is returned rather than the field's own.
         return string.Copy(this.lastError);
      }

      // ---------------------
      // INTERNAL FUNCTIONS
      // ---------------------

      static bool removeDevice(string deviceId)
      {
         bool found = false;
         IntPtr devInfoSet = SetupApi.INVALID_HANDLE_VALUE;
         bool result = false;

         // Gets every device under the USB enumerator across all setup classes; the list is
         // released after the scan.
         devInfoSet = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero, SetupApi.DICFG.ALLCLASSES);

         if (devInfoSet != SetupApi.INVALID_HANDLE_VALUE)
         {
            SetupApi.SP_DEVINFO_DATA devInfoData = new SetupApi.SP_DEVINFO_DATA();
            int bufferSize, memberIndex = 0;
            RegistryValueKind dataType;
            byte[] buffer = new byte[1024];

            // Walks the set by index until SetupDiEnumDeviceInfo fails, which also happens past
            // the last device, or until the first match.
            do
            {
               // cbSize is set to the struct size before each enumeration call.
               devInfoData.cbSize = (uint)Marshal.SizeOf(typeof(SetupApi.SP_DEVINFO_DATA));
               result = SetupApi.SetupDiEnumDeviceInfo(devInfoSet, memberIndex, ref devInfoData);
               if (result == false)
               {
                  Console.WriteLine("SetupDiEnumDeviceInfo() failed! (devInfoSet = {0}, index = {1})", devInfoSet, memberIndex);
                  break;
               }

               result = SetupApi.SetupDiGetDeviceRegistryProperty(devInfoSet, ref devInfoData, SetupApi.SPDRP.HARDWAREID, out dataType, buffer, buffer.Length, out bufferSize);
               if (result == false)
               {
                  Console.WriteLine("SetupDiGetDeviceRegistryProperty() failed!");
                  // A device whose hardware ID can't be read is skipped, and result is forced true
                  // so the loop continues.
                  memberIndex++;
                  result = true;
                  continue;
               }

               // Only the first deviceId.Length characters are read, so a longer hardware ID, e.g.
               // one with a &REV_ suffix, still matches on its VID/PID prefix; the comparison
               // ignores case.
               string id = GetAsAutoString(buffer, deviceId.Length);

               Console.WriteLine("Identifier " + id);

               if (string.Compare(id, deviceId, true) == 0)
               {
                  Console.WriteLine("Identifier " + id + " MATCH!");
                  result = SetupApi.SetupDiRemoveDevice(devInfoSet, ref devInfoData);
                  // The walk stops at the first match either way, so one call removes at most one
                  // device, and a failed removal leaves found false.
                  if (result)
                  {
                     Console.WriteLine("Device removed!");
                     found = true;
                     break;
                  }
                  else
                  {
                     Console.WriteLine("Device not removed!");
                     break;
                  }
               }
               memberIndex++;
            } while (result);

            SetupApi.SetupDiDestroyDeviceInfoList(devInfoSet);
         }
         else
         {
            Console.WriteLine("devInfoSet == SetupApi.INVALID_HANDLE_VALUE");
         }

         return found;
      }

      static bool removeOemInfFile(string deviceId)
      {
         // Uninstalling is tried for every matching file even after one fails. The result is true
         // only if all succeed, and false when no file matches.
         List<string> fileList = searchOEMInfFileNamesByText(deviceId);

         if (fileList.Count > 0)
         {
            // Uninstall files
            bool isRemoved = true;

            foreach (string fileName in fileList)
            {
               if (SetupApi.SetupUninstallOEMInf(fileName, SetupApi.SUOI.FORCEDELETE, IntPtr.Zero) == false)
               {
                  isRemoved = false;
               }
            }
            return isRemoved;
         }

         return false;
      }

      static List<string> searchOEMInfFileNamesByText(string text)
      {
         List<string> fileNameList = new List<string>();
         // Every oem*.inf in the folder built from the SystemRoot environment variable is read
         // whole as text and searched for the exact, case-sensitive text.
         string infFolder = Environment.GetEnvironmentVariable("SystemRoot") + "\\inf";
         string[] fileList = Directory.GetFiles(infFolder, "oem*.inf");
         string fileContent;

         foreach (string s in fileList)
         {
            fileContent = File.ReadAllText(s);

            if (fileContent.Contains(text))
            {
               // Only the bare file name, e.g. oem12.inf, is kept; this is the form passed to
               // SetupUninstallOEMInf.
               fileNameList.Add(s.Remove(0, s.LastIndexOf('\\') + 1));
               Console.WriteLine("Device .inf file: " + s);
            }
         }
         return fileNameList;
      }

      static string GetAsAutoString(byte[] buffer)
      {
         // The buffer is pinned so its address stays fixed while the native string is read and
         // then freed; a null result becomes an empty string.
         GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
         string value = Marshal.PtrToStringAuto(handle.AddrOfPinnedObject());
         if (object.ReferenceEquals(value, null))
         {
            value = string.Empty;
         }
         handle.Free();
         return value;
      }

      /// <summary>
      /// Reads exactly len characters, in the platform's default character width, from the start of
      /// the buffer.
      /// </summary>
      static string GetAsAutoString(byte[] buffer, int len)
      {
         GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
         string value = Marshal.PtrToStringAuto(handle.AddrOfPinnedObject(), len);
         if (object.ReferenceEquals(value, null))
         {
            value = string.Empty;
         }
         handle.Free();
         return value;
      }

      static string[] GetAsAutoStringArray(byte[] buffer, int len)
      {
         string valueAll = GetAsAutoString(buffer, len);
         // Splits a NUL-separated multi-string into its entries, dropping empty ones such as those
         // from the final terminators.
         return valueAll.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
      }
   }
}
