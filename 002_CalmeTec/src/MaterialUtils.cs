/*
 * Renderer extension methods that act on every material whose name contains a given substring. One
 * replaces those material slots with another material; the other sets a color property on them.
 */
using UnityEngine;

namespace CalmeTec
{
    public static class MaterialUtils
    {
        public static void SubstituteMaterial(this Renderer renderer, string nameContains, Material material)
        {
            
            // The array is edited and then assigned back, because edits to the returned array
            // alone do not reach the renderer.
            Material[] materials = renderer.materials;                
            for(int i = 0; i < materials.Length; i++) {
                if(materials[i].name.Contains(nameContains)) {
                    materials[i] = material;
                }
            }
            renderer.materials = materials;
        }

        public static void SubstituteMaterialColor(this Renderer renderer, string nameContains, Color color, string colorName = "_BaseColor")
        {
            for(int i = 0; i < renderer.materials.Length; i++) {
                if(renderer.materials[i].name.Contains(nameContains)) {
                    renderer.materials[i].SetColor(colorName, color);
                }
            }
        }
    }
}
