using UnityEngine;  

/* <CameraFacingBillboards>

   Rotates an object to face the camera around its vertical axis.
 */

public class CameraFacingBillboards : MonoBehaviour {
    private Camera m_Camera;

    void Awake() {
        m_Camera = Camera.main;
    }

    void Update() {
        Vector3 vecToCamera = m_Camera.transform.position - transform.position;
        // Zeroing x and z keeps only height difference, so the object turns on its vertical axis.
        vecToCamera.x = vecToCamera.z = 0;
        transform.LookAt(m_Camera.transform.position - vecToCamera);   
    }
}
