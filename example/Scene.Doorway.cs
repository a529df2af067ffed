using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        static void BuildDoorway(GameObject game, Transform player)
        {
        }
    }
}
