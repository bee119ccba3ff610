using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WorldTests
{
    [Fact]
    public void W6_ScreenFaderFadesOutToBlackAndBackIn()
    {
        ScreenFader fader = null;
        Image overlay = null;
        Engine.RegisterScene(0, "Fade", () =>
        {
            var go = new GameObject("Fader", typeof(RectTransform));
            overlay = go.AddComponent<Image>();
            overlay.color = Color.clear;
            fader = go.AddComponent<ScreenFader>().Set("overlayImage", overlay).Set("fadeOutDuration", 0.5f).Set("fadeInDuration", 0.5f);
        });
        Engine.LoadScene(0);
        Assert.Same(fader, ScreenFader.Instance);

        fader.FadeOut();
        Engine.Run(0.55f);
        Assert.Equal(new Color(0, 0, 0, 1), overlay.color);

        fader.FadeIn();
        Engine.Run(0.25f);
        Assert.InRange(overlay.color.a, 0.3f, 0.7f);
        Engine.Run(0.3f);
        Assert.Equal(0f, overlay.color.a);
    }
}

public class PlateTests
{
    [Fact]
    public void W1_AHeavyBodyDroppedOnThePlatePressesIt()
    {
        PressurePlateOneScript plate = null;
        GameObject block = null, weight = null;
        Scene.Load(() =>
        {
            Level.Floor();
            block = Level.Block(new Vector3(6, 0.5f, 0));
            plate = Level.Plate(Vector3.zero, block.transform);
            weight = Level.Box("Weight", new Vector3(0, 1.5f, 0), Vector3.one * 0.8f);
            weight.AddComponent<Rigidbody>().mass = 10f;
        });
        var model = plate.transform.Find("Plate Model");

        Scene.Run(2.5f);

        Assert.InRange(weight.transform.position.y, 0.39f, 0.42f);           // resting on the floor
        Assert.Equal(3.5f, block.transform.position.y, 2);                   // moved by its offset
        Assert.Equal(-0.55f, model.localPosition.y, 2);                      // sank 0.1 below its rest at -0.45
        var color = model.GetComponent<Renderer>().material.GetColor("_BaseColor");
        Assert.True(color.g > 0.9f && color.r < 0.1f, $"plate colour {color}");
    }
}
