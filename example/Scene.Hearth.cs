using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        static void BuildHearth(GameObject game, Transform player)
        {
        }
    }
}
