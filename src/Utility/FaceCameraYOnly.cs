using UnityEngine;

namespace Miveno.Scripts.Utility
{
    [RequireComponent(typeof(TMPro.TextMeshPro))]
    public class FaceCameraYOnly : MonoBehaviour
    {
        private Camera mainCamera;

        private void Start()
        {
            // Cached once; if the main camera changes later, this keeps pointing at the old one.
            mainCamera = Camera.main;
        }

        private void LateUpdate()
        {
            FaceCamera();
        }

        private void FaceCamera()
        {
            Vector3 directionToCamera = mainCamera.transform.position - transform.position;
            // Flattened to the horizontal plane so the text turns only around Y and stays upright.
            directionToCamera.y = 0; 
            // Points away from the camera, as the speaking icon above does, so the text's front
            // faces it and reads unmirrored.
            transform.rotation = Quaternion.LookRotation(-directionToCamera);
        }
    }
}
