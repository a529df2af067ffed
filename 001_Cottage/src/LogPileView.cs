using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Shows one child log for each log left in the night's supplies.
    /// </summary>
    public sealed class LogPileView : MonoBehaviour
    {
        void Update()
        {
            var runner = NightRunner.Instance;
            if (runner == null || runner.State == null) return;
            int logs = runner.State.Supplies.Logs;
            // Child i shows while i < logs, so zero hides all and more logs than children shows
            // all.
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(i < logs);
        }
    }
}
