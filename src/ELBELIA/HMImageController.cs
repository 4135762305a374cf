/*
 * An in-house ad on screen: a full image or a corner picture loaded from a downloaded file.
 * Closing it or tapping the picture reports once to imageClosedCallback, then it goes away.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ELBELIA
{
	public class HMImageController : MonoBehaviour
	{
		public Dictionary<string, string> imageData;
		public string placeId;
		public HMImageClosedCallback imageClosedCallback;
		public Sprite sprite;

		bool closed;

		public static HMImageController ShowImage(string path)
		{
			return Show(path, "HMImage");
		}

		/// <summary>
		/// position: 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right, offset in pixels from
		/// that corner; a time above 0 closes it after that many seconds. No animation is played.
		/// </summary>
		public static HMImageController ShowCorner(string path, int position, int animation, Vector2 offset, float time)
		{
			HMImageController controller = Show(path, "HMCorner");
			if (controller == null)
				return null;
			float x = position % 2 == 0 ? offset.x : Screen.width - offset.x;
			float y = position < 2 ? Screen.height - offset.y : offset.y;
			controller.transform.position = new Vector3(x, y, 0f);
			if (time > 0f)
				controller.Invoke("BtnClosePressed", time);
			return controller;
		}

		static HMImageController Show(string path, string name)
		{
			if (!File.Exists(path))
				return null;
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(File.ReadAllBytes(path));
			HMImageController controller = new GameObject(name).AddComponent<HMImageController>();
			controller.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			return controller;
		}

		public void BtnClosePressed()
		{
			Close(false);
		}

		public void BtnImagePressed()
		{
			Close(true);
		}

		void Close(bool clicked)
		{
			if (closed)
				return;
			closed = true;
			if (imageClosedCallback != null)
				imageClosedCallback(this, clicked);
			Destroy(gameObject);
		}
	}
}
