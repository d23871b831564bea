// Stand-in for the SpriteStudio 5 player's draw manager view (headless): keeps the render-queue base and offset of the meshes it draws.
using UnityEngine;

public class Script_SpriteStudio_DrawManagerView : MonoBehaviour
{
	public class ListMeshDraw
	{
		public int RenderQueue;
		public void RenderQueueSet(int RenderQueueBase, int OffsetDrawQueue) { RenderQueue = RenderQueueBase + OffsetDrawQueue; }
	}

	public int KindRenderQueueBase = 3000;
	public int OffsetDrawQueue;
	public ListMeshDraw ArrayListMeshDraw = new ListMeshDraw();
}
