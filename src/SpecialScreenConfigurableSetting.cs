/*
 * Editor-creatable settings asset holding a target display index, registered by Write under its
 * own type.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "SpecialScreenProductSetting.asset", menuName = "ProductData/Settings/SpecialScreenProductSetting", order = 3000)]
public class SpecialScreenConfigurableSetting : ConfigurableSetting
{
	public int targetDisplay;
}
