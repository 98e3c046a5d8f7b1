/*
 * Checks that a save file holding text that is not JSON reads as an empty store and is then
 * overwritten.
 */
using System.IO;
using CalmeTec;
using UnityEngine;
using Xunit;

public class SaveFileTests
{
    [Fact]
    public void AFileThatIsNotJsonIsReplacedByAnEmptyStore()
    {
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "savefile-" + Path.GetRandomFileName())).FullName;
        string path = FileBackedKeyValueStorage.GetPersistentDataFilePath("savedata.txt");
        File.WriteAllText(path, "{ this is not json");
        var store = new FileBackedKeyValueStorage(path);
        // An empty store returns the default it is given, here 3.
        Assert.Equal(3, store.GetInt("level", 3));
        Assert.False(store.HasStringKey("name"));
        Assert.NotEqual("{ this is not json", File.ReadAllText(path));
    }
}
