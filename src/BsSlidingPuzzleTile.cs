/*
 * Per-tile component on a UIButton3D: Awake caches the renderer and button, and Setup assigns the
 * material and records the solved index y * gridSize + x. xPos/yPos hold the tile's current cell,
 * which BsSlidingPuzzle updates on every swap.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton3D))]
public class BsSlidingPuzzleTile : MonoBehaviour 
{
	#region Public Properties

	public UIButton3D Button;
        public Renderer CustomTextureRenderer;

	#endregion

	#region Event Functions

	void Awake()
	{
        CustomTextureRenderer = this.renderer;
        // RequireComponent guarantees the button exists on this object.
        Button = this.GetComponent<UIButton3D>();
		}
		
		// Update is called once per frame
		void Update() 
		{
		}
		
		#endregion
		
        #region Public Methods
        public int PuzzlePositionIndex
        {
            get;
            private set;
        }

        public int xPos
        {
            get;
            set;
		}

        public int yPos
        {
            get;
            set;
        }

        public void Setup(Material mat, int xIndex, int yIndex, int gridSize)
        {
            CustomTextureRenderer.material = mat;
            this.PuzzlePositionIndex = (yIndex * gridSize) + xIndex;
        }
	
	#endregion
}
