using System.Collections;
using UnityEngine;

/// <summary>
/// This class finds the controllers in the scene,
/// adds the controller checker component on each controller and removes it where no controller remains
/// </summary>
class ControllerFinder : MonoBehaviour
{
    #region Methods

    public void OnEnable()
    {
        StartCoroutine(FindControllers());
    }

    public void OnDisable()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Every 0.3 seconds, adds a checker to each direct child that has children of its own, and
    /// removes it from children that have none.
    /// </summary>
    IEnumerator FindControllers()
    {
        while (true)
        {
            yield return new WaitForSeconds(.3f);

            foreach (Transform child in transform)
            {
                if (child.childCount > 0 && child.GetComponent<ControllerChecker>() == null)
                {
                    child.gameObject.AddComponent<ControllerChecker>();
                }
                if (child.childCount == 0 && child.GetComponent<ControllerChecker>() != null)
                {
                    Destroy(child.GetComponent<ControllerChecker>());
                }
            }
        }

        #endregion
    }
}
