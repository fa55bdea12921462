/*
 * Builds a 13 by 13 grid of preview blocks over a board image and recolors them from
 * classification results. Awake derives cell size and spacing from the RectTransform width and the
 * board's unit measurements. It then creates every block and stores it row-major, so a block's
 * index is row * 13 + col.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;

using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgcodecsModule;

public class CapturePreviewDisplay : MonoBehaviour {

	private int numberOfBlocks = 13 * 13;
	private float boardUnits = 259f; // The number of total units the board is drawn in.
	private float cubeUnits = 10.83f; // The size of the block in board units
	private float cubeGutter = 4.7f; // The size of the gutters between blocks (horizontal and vertical)

	public RectTransform rect;

	public GameObject displayBlockPrefab;
	public CapturePreviewBlock[] displayBlocks;

	public Texture2D displayTexture;

	Sprite displaySprite;

	public Image boardDisplayImage;

	void Awake() {
		rect = GetComponent<RectTransform>();

		// Twelve block widths plus twelve gutters give the distance from the first cell to the
		// last along one axis.
		float neededBoardSize = ((cubeUnits * 12) + (cubeGutter * 12));

		float wholeBoxSize = rect.sizeDelta.x;
		float cornerToGridSpacing = (wholeBoxSize * neededBoardSize / boardUnits);
		float spacing = (cornerToGridSpacing / 12);
		float blockSize = ((cubeUnits / boardUnits) * wholeBoxSize);
		// With a width of 259, the span is 186.36, spacing 15.53, block size 10.83 and startOffset
		// -93.18, so positions run from -93.18 to +93.18, symmetric about the middle.
		float startOffset = -(wholeBoxSize / 2) + ((wholeBoxSize - cornerToGridSpacing) / 2);

		displayBlocks = new CapturePreviewBlock[numberOfBlocks];

		displaySprite = Sprite.Create(displayTexture, new UnityEngine.Rect(0, 0, displayTexture.width, displayTexture.height), new Vector2(0.5f, 0.5f));
		boardDisplayImage = GetComponent<Image>();
		boardDisplayImage.sprite = displaySprite;
		boardDisplayImage.color = new Color(0.20784314f, 0.20784314f, 0.20784314f);

		for (int r = 0; r < 13 ; r++) {
			for (int c = 0; c < 13 ; c++) {
				CapturePreviewBlock bloxelsBlock = Instantiate(displayBlockPrefab).GetComponent<CapturePreviewBlock>();
				bloxelsBlock.transform.SetParent(this.transform, true);
				bloxelsBlock.transform.localPosition = Vector3.zero;
				bloxelsBlock.Initialize(c, r, startOffset, spacing, blockSize, displaySprite);
				bloxelsBlock.transform.localScale = Vector3.one;
				// For example, col 2, row 3 is stored at index 41.
				displayBlocks[(r * 13) + c] = bloxelsBlock;
			}
		}

	}

	void OnDestroy() {
		Unload();
	}

	void Unload() {
		displayBlockPrefab = null;
		displayBlocks = null;

		displayTexture = null;
		displaySprite = null;

		boardDisplayImage = null;
	}

	public void SetBlockColors(BlockColor[,] blockColors, bool animate = false) {
				for (int row = 0; row < 13; row++) {
			for (int col = 0; col < 13; col++) {
				// The input array is indexed [col, row], while the block array is row-major.
				BlockColor blockColor = blockColors[col, row];
				displayBlocks[(row * 13) + col].SetBlockColor(blockColor, animate);
			}
		}
	}

	public void MarkAllUnclassified() {
		for (int i = 0; i < numberOfBlocks; i++) {
			displayBlocks[i].MarkTransparent();
		}
	}

	public void UpdateBlock(int col, int row, BlockColor blockColor, bool animate = false) {
		displayBlocks[(row * 13) + col].SetBlockColor(blockColor, animate);
	}
}
