/*
 * Activates the object only when the configuration's OYD_Enabled value equals its serialized
 * _availableOYD flag.
 */
using TellaDor.Configuration;
using UnityEngine;
using Zenject;

public class InterchangeablePiece : MonoBehaviour
{
    [SerializeField]
    private bool _availableOYD;

    [Inject]
    private void OnInject(IConfiguration configuration)
    {
        configuration.TryGetValue("OYD_Enabled", out bool isOYD);
        gameObject.SetActive(isOYD == _availableOYD);
    }
}
