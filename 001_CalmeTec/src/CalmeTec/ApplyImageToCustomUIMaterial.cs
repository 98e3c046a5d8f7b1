/*
 * On Awake, swaps the Image's material for a private copy whose named texture property holds the
 * sprite's texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
    [RequireComponent(typeof(Image))]
    public class ApplyImageToCustomUIMaterial : MonoBehaviour
    {
        [SerializeField]
        private string ShaderTextureId = "_BaseTexture";

        private void Awake()
        {
            var image = GetComponent<Image>();
            // The copy keeps the texture change off the shared material, so other Images using it
            // are unaffected.
            var material = Instantiate(image.material);
            material.SetTexture(ShaderTextureId, image.sprite.texture);
            image.material = material;
        }
    }
}
