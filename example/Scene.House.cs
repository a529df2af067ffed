using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        static void BuildHouse(GameObject game, Transform player)
        {
        }
    }
}
