using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's scene through the stand-in's player loop, with the save file in a
// folder of its own.
public abstract class Play : IDisposable
{
    protected readonly string Folder = Directory.CreateTempSubdirectory("snek").FullName;
    protected Scene S;

    protected Play()
    {
        Application.persistentDataPath = Folder;
        Open();
    }

    protected Rigidbody Body => S.Snek.GetComponent<Rigidbody>();
    protected string SaveFile => Path.Combine(Folder, "data.bin");

    protected void Open(bool android = false)
    {
        S = new Scene(android);
        S.Wait(1);
        S.Game.Rnd = new System.Random(1);
    }

    // Leaves the title, fires, and puts the flying snek where the test needs it.
    protected void Fly(Vector3 at, Vector3 velocity)
    {
        S.Hold(KeyCode.Return, 1);
        S.Hold(KeyCode.Space, 1);
        S.Wait(1);
        S.Snek.transform.position = at;
        Body.velocity = velocity;
    }

    protected void WaitUntil(Func<bool> done, int frames = 1000)
    {
        for (int i = 0; i < frames && !done(); i++)
            S.Wait(1);
        Assert.True(done());
    }

    protected static GameObject Put(GameObject prefab, float x, float y, float z = 0) =>
        UnityEngine.Object.Instantiate(prefab, new Vector3(x, y, z), new Quaternion());

    protected static GameObject[] Named(string name) =>
        GameObject.FindGameObjectsWithTag("Untagged").Where(g => g.name == name + "(Clone)").ToArray();

    public void Dispose() => Directory.Delete(Folder, true);
}
