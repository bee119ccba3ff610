/*
 * Sets up a global URP post-processing look and switches it between three fixed presets. Start
 * uses the assigned Volume, or the first one in the scene, or builds a global one with a fresh
 * profile. It then makes sure the profile holds five effect overrides and caches them in fields.
 * ApplyPreset writes a full set of values into those cached overrides, so it depends on Start
 * having run first; calling it earlier dereferences null fields.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Реализация PostProcessing через Volume (URP)
/// Управляет глобальными эффектами атмосферы
/// </summary>
public class HorrorAtmosphereURP : MonoBehaviour
{
    /// <summary>
    /// Presets get harsher in order: exposure drops from -0.4 to -0.6 to -0.8, and vignette
    /// intensity rises from 0.45 to 0.5 to 0.6.
    /// </summary>
    public enum HorrorPreset
    {
        SwampHorror,
        ColdNight,
        Nightmare
    }
    
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private Volume postProcessVolume;
    
    [Header("=== ПРЕСЕТЫ ===")]
    [SerializeField] private HorrorPreset preset = HorrorPreset.SwampHorror;
    
    // Effect Components
    private ColorAdjustments colorAdjustments;
    private Vignette vignette;
    private FilmGrain filmGrain;
    private ChromaticAberration chromaticAberration;
    private LiftGammaGain liftGammaGain;
    
    void Start()
    {
        // An assigned volume wins; otherwise the first Volume found in the scene is used, and a
        // new one is built only when there is none.
        if (postProcessVolume == null)
            postProcessVolume = FindFirstObjectByType<Volume>();
        
        if (postProcessVolume == null)
        {
            CreateVolume();
        }
        
        GetOrCreateEffects();
        ApplyPreset(preset);
    }
    
    /// <summary>
    /// Builds a global volume, which applies wherever the camera is, with an empty profile created
    /// at runtime so GetOrCreateEffects has something to add overrides to.
    /// </summary>
    void CreateVolume()
    {
        GameObject volObj = new GameObject("Horror Post Process Volume");
        postProcessVolume = volObj.AddComponent<Volume>();
        postProcessVolume.isGlobal = true;
        postProcessVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
    }
    
    /// <summary>
    /// For each effect, reuses an override already in the profile or adds a new one, so no effect
    /// type is added twice. After this every cached effect field is non-null.
    /// </summary>
    void GetOrCreateEffects()
    {
        VolumeProfile profile = postProcessVolume.profile;
        
        if (!profile.TryGet(out colorAdjustments))
            colorAdjustments = profile.Add<ColorAdjustments>();
            
        if (!profile.TryGet(out vignette))
            vignette = profile.Add<Vignette>();
            
        if (!profile.TryGet(out filmGrain))
            filmGrain = profile.Add<FilmGrain>();
            
        if (!profile.TryGet(out chromaticAberration))
            chromaticAberration = profile.Add<ChromaticAberration>();
            
        if (!profile.TryGet(out liftGammaGain))
            liftGammaGain = profile.Add<LiftGammaGain>();
    }
    
    /// <summary>
    /// Each case turns on all five effects and overrides the same parameters, so switching presets
    /// fully replaces what the previous preset set. Override marks a parameter as overridden and
    /// sets its value; parameters not listed keep what the profile had. Any value outside the three
    /// cases still updates preset but changes nothing else.
    /// </summary>
    public void ApplyPreset(HorrorPreset newPreset)
    {
        preset = newPreset;
        
        switch (newPreset)
        {
            case HorrorPreset.SwampHorror:
                colorAdjustments.active = true;
                colorAdjustments.postExposure.Override(-0.4f);
                colorAdjustments.contrast.Override(20f);
                colorAdjustments.saturation.Override(-25f);
                // The color filter multiplies the image, so (0.85, 0.95, 0.9) dims red by 15% and
                // blue by 10% relative to green.
                colorAdjustments.colorFilter.Override(new Color(0.85f, 0.95f, 0.9f));
                
                liftGammaGain.active = true;
                // Данные для болота: лифт в зелень, гамма в тень
                liftGammaGain.lift.Override(new Vector4(0f, 0.05f, 0f, 0f));
                // xyz shift red, green and blue; w, the overall offset, stays 0 in every preset.
                // Here gamma cools midtones by lowering red and raising blue by 0.05.
                liftGammaGain.gamma.Override(new Vector4(-0.05f, 0f, 0.05f, 0f));
                
                vignette.active = true;
                vignette.intensity.Override(0.45f);
                vignette.smoothness.Override(0.4f);
                // Vignette edges fade to a dark green rather than the default black.
                vignette.color.Override(new Color(0f, 0.1f, 0.05f));
                
                filmGrain.active = true;
                filmGrain.intensity.Override(0.35f);
                filmGrain.type.Override(FilmGrainLookup.Medium3);
                
                chromaticAberration.active = true;
                chromaticAberration.intensity.Override(0.15f);
                break;
                
            case HorrorPreset.ColdNight:
                colorAdjustments.active = true;
                colorAdjustments.postExposure.Override(-0.6f);
                colorAdjustments.contrast.Override(25f);
                colorAdjustments.saturation.Override(-40f);
                colorAdjustments.colorFilter.Override(new Color(0.8f, 0.85f, 1f));
                
                liftGammaGain.active = true;
                // Shadows move toward blue (+0.1) and away from red (-0.05), along the same lines
                // as the bluish color filter above.
                liftGammaGain.lift.Override(new Vector4(-0.05f, -0.02f, 0.1f, 0f));
                liftGammaGain.gamma.Override(new Vector4(-0.05f, 0f, 0.08f, 0f));
                
                vignette.active = true;
                vignette.intensity.Override(0.5f);
                vignette.smoothness.Override(0.35f);
                vignette.color.Override(new Color(0f, 0.02f, 0.08f));
                
                filmGrain.active = true;
                filmGrain.intensity.Override(0.25f);
                filmGrain.type.Override(FilmGrainLookup.Thin1);
                
                chromaticAberration.active = true;
                chromaticAberration.intensity.Override(0.1f);
                break;
                
            case HorrorPreset.Nightmare:
                colorAdjustments.active = true;
                colorAdjustments.postExposure.Override(-0.8f);
                colorAdjustments.contrast.Override(35f);
                colorAdjustments.saturation.Override(-50f);
                colorAdjustments.colorFilter.Override(new Color(0.9f, 0.8f, 0.95f));
                
                liftGammaGain.active = true;
                liftGammaGain.lift.Override(new Vector4(0.05f, -0.05f, 0.05f, 0f));
                liftGammaGain.gamma.Override(new Vector4(0f, -0.05f, 0.05f, 0f));
                
                vignette.active = true;
                vignette.intensity.Override(0.6f);
                vignette.smoothness.Override(0.3f);
                vignette.color.Override(new Color(0.05f, 0f, 0.05f));
                
                filmGrain.active = true;
                filmGrain.intensity.Override(0.5f);
                // The strongest grain (0.5) and chromatic aberration (0.25) of the three presets.
                filmGrain.type.Override(FilmGrainLookup.Large01);
                
                chromaticAberration.active = true;
                chromaticAberration.intensity.Override(0.25f);
                break;
        }
    }
}
