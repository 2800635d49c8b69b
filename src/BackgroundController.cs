using UnityEngine;

/// <summary>
/// The level's background lights; a level's sky settings are applied to them and to the ambient
/// light.
/// </summary>
public class BackgroundController : MonoBehaviour
{
    public static BackgroundController Instance { get; private set; }

    [SerializeField]
    private Light skyLight;
    [SerializeField]
    private Light skyPointLight;

    private void Awake()
    {
        Instance = this;
    }

    public void OnSetupBackgroundScale(Color light, Color point, Color ambient)
    {
        if (skyLight != null)
        {
            skyLight.color = light;
        }
        if (skyPointLight != null)
        {
            skyPointLight.color = point;
        }
        RenderSettings.ambientLight = ambient;
    }

    public void OnSetLightInfo(float pointIntensity, float ambientIntensity)
    {
        if (skyPointLight != null)
        {
            skyPointLight.intensity = pointIntensity;
        }
        RenderSettings.ambientIntensity = ambientIntensity;
    }
}
