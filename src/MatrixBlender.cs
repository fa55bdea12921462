/*
 * Animates a camera's projection matrix toward a target by interpolating all sixteen entries over
 * a duration, one step per frame.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MatrixBlender : MonoBehaviour
{
    IEnumerator LerpFromTo(Camera cam, Matrix4x4 src, Matrix4x4 dest, float duration)
    {
       var startTime = Time.time;
       while (Time.time - startTime < duration)
       {
            cam.projectionMatrix = MatrixLerp(src, dest, (Time.time - startTime) / duration);
            yield return 1;
       }
       // Sets dest exactly because the loop exits before the fraction reaches 1; with a zero
       // duration the loop is skipped entirely.
       cam.projectionMatrix = dest;
    }
    public static Matrix4x4 MatrixLerp(Matrix4x4 from, Matrix4x4 to, float time)
    {
        var ret = new Matrix4x4();
        for (var i = 0; i < 16; i++)
            ret[i] = Mathf.Lerp(from[i], to[i], time);
        return ret;
    }
    public Coroutine BlendToMatrix(Camera cam, Matrix4x4 targetMatrix, float duration)
    {
        // Only one blend runs at a time, and a new blend starts from wherever the previous one
        // left the matrix.
        StopAllCoroutines();
        return StartCoroutine(LerpFromTo(cam, cam.projectionMatrix, targetMatrix, duration));
    }
}
