// Stand-in for the Unity engine's built-in components: audio that plays nothing, a camera with an
// orthographic projection, renderers with bounds and a material colour, animations with no clips,
// particles with a lifetime, rigidbodies integrated without collisions, and textures of a blank
// screen that encode to real PNG files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine {

	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool playOnAwake = true;
		public void Play() { }
		public void PlayOneShot(AudioClip clip) { }
	}

	public static class AudioListener {
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1;
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main {
			get {
				Object[] cams = FindObjectsOfType(typeof(Camera));
				// Picks a camera named Main Camera, or else any camera, where Unity returns the
				// first enabled camera tagged MainCamera.
				return (Camera)(cams.FirstOrDefault(c => c.name == "Main Camera") ?? cams.FirstOrDefault());
			}
		}

		/// <summary>Orthographic: the camera's view, 2 * orthographicSize high, fills the screen.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position) {
			// The camera's rotation is ignored, unlike Unity, which maps the point through the
			// camera's rotated frame.
			Vector3 local = position - transform.position;
			float x = (local.x / (orthographicSize * aspect) * 0.5f + 0.5f) * Screen.width;
			float y = (local.y / orthographicSize * 0.5f + 0.5f) * Screen.height;
			return new Vector3(x, y, local.z);
		}
	}

	public class Material {
		public Color color = Color.white;
	}

	public class Renderer : Component {
		public bool enabled = true;
		[NonSerialized] Material ownMaterial;

		public Material material { get { return ownMaterial ?? (ownMaterial = new Material()); } set { ownMaterial = value; } }

		/// <summary>A unit cube scaled by the transforms, at the object's position.</summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class AnimationState {
		public string name;
	}

	/// <summary>No clips are loaded (they are art), so there is nothing to play.</summary>
	public class Animation : Behaviour, IEnumerable {
		[NonSerialized] List<AnimationState> states = new List<AnimationState>();
		public bool Play(string animation) { return states.Any(s => s.name == animation); }
		public IEnumerator GetEnumerator() { return states.GetEnumerator(); }
	}

	public class ParticleSystem : Component {
		public float startSize = 1;
		public Color startColor = Color.white;
		public float startLifetime = 1;
		[NonSerialized] float aliveUntil = -1;
		[NonSerialized] int particles;

		public void Emit(int count) {
			particles += count;
			aliveUntil = Time.time + startLifetime;
		}

		public bool IsAlive() { return particles > 0 && Time.time < aliveUntil; }
	}

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		[NonSerialized] Vector3 force, torque;

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) {
			switch (mode) {
				case ForceMode.Force: force += f; break;
				case ForceMode.Acceleration: force += f; break;
				case ForceMode.Impulse: velocity += f; break;
				case ForceMode.VelocityChange: velocity += f; break;
			}
		}

		/// <summary>Every body has a mass of 1.</summary>
		public void AddTorque(Vector3 t) { torque += t; }

		/// <summary>
		/// No gravity is applied and angularVelocity never turns the transform, unlike Unity, where
		/// bodies fall under gravity by default and rotate with their angular velocity.
		/// </summary>
		internal void Integrate(float dt) {
			velocity += force * dt;
			angularVelocity += torque * dt;
			force = torque = Vector3.zero;
			transform.position += velocity * dt;
		}
	}

	public class Collision {
		public GameObject gameObject { get; private set; }
		public Transform transform { get { return gameObject.transform; } }
		/// <summary>Host: the object that was hit by the one receiving OnCollisionEnter.</summary>
		public Collision(GameObject other) { gameObject = other; }
	}

	public enum TextureFormat { RGB24, ARGB32, RGBA32 }

	public class Texture2D : Object {
		public int width { get; private set; }
		public int height { get; private set; }
		bool mipmaps;
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.width = Math.Max(1, width);
			this.height = Math.Max(1, height);
			mipmaps = mipmap;
			pixels = new Color[this.width * this.height];
		}

		/// <summary>Copies from the screen, which is black: nothing is drawn.</summary>
		public void ReadPixels(Rect source, int destX, int destY) {
			// The source rect and destination offsets are ignored and the whole texture turns
			// black, where Unity copies only that rect, placed at the given offset.
			for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.black;
		}

		public void Apply() { }

		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }

		/// <summary>Level 0 is the texture, each further level halves it by averaging 2x2 blocks.</summary>
		public Color[] GetPixels(int miplevel) {
			Color[] level = pixels;
			int w = width, h = height;
			for (int m = 0; m < miplevel && mipmaps; m++) {
				int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
				Color[] next = new Color[nw * nh];
				for (int y = 0; y < nh; y++) {
					for (int x = 0; x < nw; x++) {
						Color sum = new Color(0, 0, 0, 0);
						for (int k = 0; k < 4; k++) {
							Color c = level[Math.Min(h - 1, y * 2 + k / 2) * w + Math.Min(w - 1, x * 2 + k % 2)];
							sum = new Color(sum.r + c.r / 4, sum.g + c.g / 4, sum.b + c.b / 4, sum.a + c.a / 4);
						}
						next[y * nw + x] = sum;
					}
				}
				level = next;
				w = nw;
				h = nh;
			}
			return level;
		}

		/// <summary>
		/// The texture format is ignored and the PNG always has three 8-bit channels with no alpha,
		/// where Unity keeps the alpha channel for formats that have one.
		/// </summary>
		public byte[] EncodeToPNG() {
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--) {
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) {
					Color c = pixels[y * width + x];
					raw.WriteByte(ToByte(c.r));
					raw.WriteByte(ToByte(c.g));
					raw.WriteByte(ToByte(c.b));
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 2;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255); }

		static void WriteBigEndian(byte[] buffer, int offset, uint value) {
			for (int i = 0; i < 4; i++) buffer[offset + i] = (byte)(value >> (24 - 8 * i));
		}

		static void WriteChunk(Stream png, string type, byte[] data) {
			byte[] head = new byte[8];
			WriteBigEndian(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			byte[] crc = new byte[4];
			WriteBigEndian(crc, 0, System.IO.Hashing.Crc32.HashToUInt32(head.Skip(4).Concat(data).ToArray()));
			png.Write(head);
			png.Write(data);
			png.Write(crc);
		}
	}
}
