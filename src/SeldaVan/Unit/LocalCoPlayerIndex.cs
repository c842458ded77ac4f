/*
 * Stores a player index on an object, defaulting to zero.
 */
using UnityEngine;
using Mivador;

namespace SeldaVan
{
    public class LocalCoPlayerIndex : MonoBehaviour
    {
        public int PlayerIndex = 0;
    }
}
