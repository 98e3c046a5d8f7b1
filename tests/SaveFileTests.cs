using System.IO;
using CalmeTec;
using UnityEngine;
using Xunit;

public class SaveFileTests
{
    static string NewDataFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "savefile-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
        return folder;
    }

    [Fact]
    public void ValuesOfEachTypeSavedAreReadBackByAFreshStore()
    {
        NewDataFolder();
        string path = FileBackedKeyValueStorage.GetPersistentDataFilePath("savedata.txt");
        var store = new FileBackedKeyValueStorage(path, false, false, "RALROLIA");
        store.SetString("name", "slot 1");
        store.SetInt("level", 7);
        store.SetFloat("volume", 0.25f);
        store.SetBool("intro", true);
        store.Save();

        var fresh = new FileBackedKeyValueStorage(path, false, false, "RALROLIA");
        Assert.Equal("slot 1", fresh.GetString("name"));
        Assert.Equal(7, fresh.GetInt("level"));
        Assert.Equal(0.25f, fresh.GetFloat("volume"));
        Assert.True(fresh.GetBool("intro"));
        Assert.False(fresh.HasIntKey("name"));
    }

    [Fact]
    public void AFileThatIsNotJsonIsReplacedByAnEmptyStore()
    {
        NewDataFolder();
        string path = FileBackedKeyValueStorage.GetPersistentDataFilePath("savedata.txt");
        File.WriteAllText(path, "{ this is not json");
        var store = new FileBackedKeyValueStorage(path);
        Assert.Equal(3, store.GetInt("level", 3));
        Assert.False(store.HasStringKey("name"));
        Assert.NotEqual("{ this is not json", File.ReadAllText(path));
    }
}
