/*
 * Tests the DataID registration API against real files. Request files go to temporary paths; two
 * calls must give identical 32-byte contents, and a missing folder must return false. Registration
 * tests share app_reg.dat in the base directory, so each runs inside WithoutRegFile. A wrong
 * serial must save nothing, and a missing file, a 3-byte file or a copied request file must not
 * count as registered.
 */
using System;
using System.IO;
using Xunit;

public class DataIDTests
{
    private static readonly string RegFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_reg.dat");

    /// <summary>
    /// Chạy một test với app_reg.dat bị xoá trước và sau
    /// </summary>
    private static void WithoutRegFile(Action test)
    {
        // File.Delete does nothing when the file is absent, so each test starts without the file
        // even if an earlier test left one behind.
        File.Delete(RegFile);
        try
        {
            test();
        }
        finally
        {
            File.Delete(RegFile);
        }
    }

    [Fact]
    public void RequestFileHoldsStableEncryptedMachineID()
    {
        string first = Path.GetTempFileName();
        string second = Path.GetTempFileName();
        try
        {
            Assert.True(DataID.CreateRequestFile(first));
            Assert.True(DataID.CreateRequestFile(second));
            Assert.Equal(32, new FileInfo(first).Length);
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(second));
        }
        finally
        {
            File.Delete(first);
            File.Delete(second);
        }
    }

    [Fact]
    public void RequestFileInMissingFolderFails()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "request.dat");
        Assert.False(DataID.CreateRequestFile(path));
    }

    [Fact]
    public void WrongSerialIsRefusedAndNothingSaved()
    {
        WithoutRegFile(() =>
        {
            Assert.False(DataID.CreateRegistrationFile("WRONG"));
            Assert.False(File.Exists(RegFile));
        });
    }

    [Fact]
    public void NotRegisteredWithoutRegistrationFile()
    {
        WithoutRegFile(() => Assert.False(DataID.IsAppRegistered()));
    }

    [Fact]
    public void NotRegisteredWhenRegistrationFileIsNotAesBlocks()
    {
        WithoutRegFile(() =>
        {
            File.WriteAllBytes(RegFile, new byte[] { 1, 2, 3 });
            Assert.False(DataID.IsAppRegistered());
        });
    }

    [Fact]
    public void NotRegisteredWhenRegistrationFileHoldsRequestFile()
    {
        WithoutRegFile(() =>
        {
            // A request file written to the registration path must not count as a registration.
            Assert.True(DataID.CreateRequestFile(RegFile));
            Assert.False(DataID.IsAppRegistered());
        });
    }
}
