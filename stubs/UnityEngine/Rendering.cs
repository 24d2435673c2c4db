// Stand-in for Unity's rendering (UnityEngine is not rebuilt): there is no renderer. Cameras give rays, materials
// keep their textures, textures are decoded and encoded with StbImageSharp and StbImageWriteSharp, and GUI
// records what OnGUI drew for the host to show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => Engine.Objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public RenderTexture targetTexture;

        // a 60 degree vertical field of view; (0.5, 0.5) is straight ahead
        public Ray ViewportPointToRay(Vector3 point)
        {
            float tan = MathF.Tan(MathF.PI / 6);
            return new Ray(transform.position, transform.forward + transform.right * ((point.x * 2 - 1) * tan * Screen.width / Screen.height) + transform.up * ((point.y * 2 - 1) * tan));
        }

        /// <summary>
        /// In this stub, rendering does nothing and leaves targetTexture untouched, whereas Unity
        /// draws the camera's view into it.
        /// </summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material shared, instance;

        public Material sharedMaterial
        {
            get => shared;
            set { shared = value; instance = null; }
        }

        // this renderer's own copy, made once
        public Material material
        {
            get => instance ??= shared is null ? null : new Material(shared) { name = shared.name + " (Instance)" };
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// In this stub, reading mesh gives the shared mesh itself, so changes reach every filter
        /// that shares it. Unity would instead make this filter its own copy on first read.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material(string name) => this.name = name;
        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
        }

        public void SetTexture(string property, Texture texture) => textures[property] = texture;
        public Texture GetTexture(string property) => textures.GetValueOrDefault(property);
        public void SetTextureOffset(string property, Vector2 offset) => offsets[property] = offset;
        public Vector2 GetTextureOffset(string property) => offsets.GetValueOrDefault(property);
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>
        /// The format and mip flag are ignored, so the pixels are always held as four bytes each,
        /// even for RGB24, which Unity stores as three.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                (width, height, pixels) = (image.Width, image.Height, image.Data);
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToJPG(int quality)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        // the active RenderTexture holds nothing: there is no renderer
        public void ReadPixels(Rect source, int destX, int destY) => Array.Clear(pixels);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public void DiscardContents() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public enum ScaleMode { ScaleToFit }

    public static class GUI
    {
        public static void Label(Rect position, string text) => Engine.gui.Add("GUI: " + text);
        /// <summary>
        /// Only the texture's name is recorded. The position, scale mode, blending and aspect take
        /// no effect, unlike Unity, which draws the image.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
            => Engine.gui.Add("GUI texture: " + image?.name);
    }

    public static class Screen
    {
        public static int width, height;
        public static bool fullScreen;

        public static void SetResolution(int width, int height, bool fullscreen)
            => (Screen.width, Screen.height, fullScreen) = (width, height, fullscreen);
    }

    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Graphics
    {
        public static Rendering.GraphicsTier activeTier;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsTier { Tier1 }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingModel
    {
        public bool enabled;
    }

    public class PostProcessingProfile
    {
        public PostProcessingModel ambientOcclusion = new PostProcessingModel(), vignette = new PostProcessingModel(),
            motionBlur = new PostProcessingModel(), antialiasing = new PostProcessingModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
