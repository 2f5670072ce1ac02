/*
 * At start, replaces the scene's lightmaps with one entry that uses near1 as its directional map
 * and far1 as its color map. Update does nothing.
 */
using UnityEngine;

namespace AlriVex
{    
    public class LightMapManager : MonoBehaviour  {
        
        public Texture2D near1;
        public Texture2D far1;
        public Texture2D near2;
        public Texture2D far2;
        LightmapData[] lightMapData = new LightmapData[1];
        
        void Start () {
            
            lightMapData[0] = new LightmapData();
            lightMapData[0].lightmapDir = near1;
            lightMapData[0].lightmapColor = far1;
            
            LightmapSettings.lightmaps = lightMapData;
        }
        
        void Update () {
        
        }
    }

}
