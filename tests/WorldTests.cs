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
