/*
 * Binds an application registration to the current machine. WMI hardware fields are hashed and
 * given a fixed prefix to form a machine ID, and an HMAC keyed with SecretKey turns that ID into a
 * 20-character serial. CreateRequestFile writes the AES-encrypted machine ID.
 * CreateRegistrationFile accepts a serial only if it matches the one computed locally, then stores
 * it encrypted beside the executable. IsAppRegistered decrypts that file and recomputes the
 * serial, so a hardware change ends the registration.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

public class DataID
{
    /// <summary>
    /// Both the write and the read path look this name up in the base directory, so renaming it
    /// strands existing registrations.
    /// </summary>
    private static readonly string RegistrationFileName = "app_reg.dat";
    private static string SecretKey => "YOUR_SECRET_KEY";

    /// <summary>
    /// Tạo file request để gửi cho người có secret key
    /// </summary>
    public static bool CreateRequestFile(string filePath)
    {
        try
        {
            // The file holds the machine ID, not the serial; decrypting it with SecretKey and
            // applying GenerateSerialFromMachineID's HMAC yields the serial the user must enter.
            byte[] encrypted = EncryptWithSecretKey(GetMachineID());
            File.WriteAllBytes(filePath, encrypted);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Tạo file đăng ký với serial được cung cấp
    /// </summary>
    public static bool CreateRegistrationFile(string userSerial)
    {
        // This runs before the try, so an exception from fingerprinting reaches the caller instead
        // of returning false.
        string machineID = GenerateSerialFromMachineID();

        // The match is ordinal and case-sensitive, and serials are upper-case hex, so a lower-case
        // entry is rejected.
        if (userSerial != machineID)
        {
            return false;
        }

        try
        {
            byte[] encrypted = EncryptWithSecretKey(machineID);
            File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RegistrationFileName), encrypted);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Kiểm tra ứng dụng đã đăng ký chưa
    /// </summary>
    public static bool IsAppRegistered()
    {
        string regFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RegistrationFileName);

        if (!File.Exists(regFile))
        {
            return false;
        }

        try
        {
            byte[] encryptedData = File.ReadAllBytes(regFile);
            string savedSerial = DecryptWithSecretKey(encryptedData);
            string currentSerial = GenerateSerialFromMachineID();

            // This fails if the file came from another machine or the fingerprinted hardware
            // changed; a corrupt file throws during decryption and also gives false.
            return savedSerial == currentSerial;
        }
        catch (Exception)
        {
            return false;
        }
    }

    #region Helper Methods

    /// <summary>
    /// Lấy Machine ID
    /// </summary>
    private static string GetMachineID()
    {
        string rawID = GetRawMachineID();
        return "SOLDAZO-" + rawID;
    }

    /// <summary>
    /// Generate serial từ Machine ID
    /// </summary>
    private static string GenerateSerialFromMachineID()
    {
        string machineID = GetMachineID();

        using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretKey)))
        {
            byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(machineID));
            // The 32 hash bytes become 64 hex characters, and only the first 20 are kept.
            string serial = BitConverter.ToString(hash).Replace("-", "").Substring(0, 20).ToUpper();
            return serial;
        }
    }

    /// <summary>
    /// Lấy raw machine ID từ WMI
    /// </summary>
    private static string GetRawMachineID()
    {
        try
        {
            StringBuilder combined = new StringBuilder();

            // 1. Motherboard Serial
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string serial = obj["SerialNumber"]?.ToString()?.Trim();
                        // A placeholder serial is skipped: it needs at least 8 characters and 2
                        // digits, so a value like AB12 is rejected.
                        if (!string.IsNullOrEmpty(serial) && serial.Count(char.IsDigit) >= 2 && serial.Length >= 8)
                        {
                            combined.Append(serial + ";");
                            break;
                        }
                    }
            }
            catch { }

            // 2. Computer UUID
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string uuid = obj["UUID"]?.ToString()?.Trim();
                        // Values starting with eight zeros or eight Fs are treated as unset
                        // firmware UUIDs and skipped.
                        if (!string.IsNullOrEmpty(uuid) &&
                            !uuid.StartsWith("00000000") &&
                            !uuid.StartsWith("FFFFFFFF") &&
                            !uuid.Equals("00000000-0000-0000-0000-000000000000", StringComparison.OrdinalIgnoreCase) &&
                            !uuid.Equals("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF", StringComparison.OrdinalIgnoreCase))
                        {
                            combined.Append(uuid + ";");
                            break;
                        }
                    }
            }
            catch { }

            // 3. Physical media serial number (Fallback)
            if (combined.Length == 0)
            {
                // This block is reached only when neither the board serial nor the UUID qualified;
                // the machine name is then appended, so the hashed string is never empty.
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMedia"))
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            string serial = obj["SerialNumber"]?.ToString().Trim();
                            if (!string.IsNullOrEmpty(serial))
                            {
                                combined.Append(serial + ";");
                                break;
                            }
                        }
                }
                catch { }

                // 4. System Name (basic fallback)
                combined.Append("NAME:" + Environment.MachineName + ";");
            }

            // Generate hash
            using (var sha256 = SHA256.Create())
            {
                // The fields are joined by ';' in a fixed order, so unchanged hardware reproduces
                // the same ID; 16 hex characters (8 bytes) are returned.
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(combined.ToString()));
                return BitConverter.ToString(bytes).Replace("-", "").Substring(0, 16);
            }
        }
        catch (Exception)
        {
            // Each WMI query swallows its own errors, so only failures outside them arrive here
            // and are rethrown.
            throw;
        }
    }

    private static byte[] EncryptWithSecretKey(string data)
    {
        using (Aes aes = Aes.Create())
        {
            // PadRight fills with spaces to 32 characters, so an ASCII key of up to 32 characters
            // yields the 32-byte AES-256 key.
            aes.Key = Encoding.UTF8.GetBytes(SecretKey.PadRight(32));
            // DecryptWithSecretKey sets the same key and IV, which is what lets it reverse this
            // output.
            aes.IV = new byte[16];

            using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
            {
                byte[] dataBytes = Encoding.UTF8.GetBytes(data);
                return encryptor.TransformFinalBlock(dataBytes, 0, dataBytes.Length);
            }
        }
    }

    private static string DecryptWithSecretKey(byte[] encryptedData)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(SecretKey.PadRight(32));
            aes.IV = new byte[16];

            using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
            {
                // A wrong key or altered data usually fails the padding check and throws, which
                // IsAppRegistered turns into false.
                byte[] decryptedBytes = decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
                return Encoding.UTF8.GetString(decryptedBytes);
            }
        }
    }

    #endregion
}
