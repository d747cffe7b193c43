/*
 * Shows or hides the ball's mesh object held by the shared GlobalWork.
 */
namespace PMod.Gameplay
{
    public class PModGameplay : SingletonMonoBehaviour<PModGameplay>
    {
        public void SetKatamariMeshVisibility(bool visible)
        {
            GlobalWork.Instance.katamariMesh.SetActive(visible);
        }
    }
}
