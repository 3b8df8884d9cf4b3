/*
 * Orbits a camera around a target Transform from touch gestures. The direction from target to
 * camera and the camera's up are held in target-local space by two Vector3Rotator instances, and
 * the distance by a SmoothFloat. Gesture handlers and MoveTo only set new goals on these and
 * restart their Hermite splines. LateUpdate reads the current values every frame, places the
 * camera and looks at the target. Drags become trackball turns through CalcOrthoAndAngle, twists
 * roll the up vector about the view axis, and zoom shifts the target distance.
 */
using UnityEngine;

public class ControlCamera : MonoBehaviour
{
    public Transform targetTransform;
    public Transform cameraTransform;
    /// <summary>
    /// Target-to-camera direction in target-local space from the previous placement; LateUpdate
    /// turns the change since then into a rotation of the up vector.
    /// </summary>
    private Vector3 prevTargetToCameraDir;

    /// <summary>
    /// Start, zoom and MoveTo all clamp to these bounds.
    /// </summary>
    public float minDistance = 1.0f;
    public float maxDistance = 1000.0f;
    public float startCameraDistance = 2.0f;
    /// <summary>
    /// The camera is placed along startDir in the target's local frame, so its length multiplies
    /// the distance; startUp is the local up for the first LookAt.
    /// </summary>
    public Vector3 startDir = new Vector3(0, 0, 1);
    public Vector3 startUp = new Vector3(1, 0, 0);
    public float zoomCoeficient = 1.0f;

    Vector3Rotator targetCameraRotator = new Vector3Rotator(new HermiteSpline(0.6f, 0.6f, 0.9f));
    Vector3Rotator cameraUpRotator = new Vector3Rotator(new HermiteSpline(0.6f, 0.6f, 0.9f));
    private SmoothFloat cameraDistance = new SmoothFloat(new HermiteSpline(0.8f, 0.7f, 0.9f));

    void Start()
    {
        float startDistance = Mathf.Clamp(startCameraDistance, minDistance, maxDistance);
        targetCameraRotator.CurrentVector = startDir;
        cameraUpRotator.CurrentVector = startUp;

        // Current is written first because the Target setter copies the present Current into its
        // start value.
        cameraDistance.Current = startDistance;
        cameraDistance.Target = startDistance ;

        Vector3 targetPos = targetTransform.position;
        Vector3 camPos = targetPos + targetTransform.TransformDirection(startDir) * cameraDistance.Current;

        Vector3 targetToCameraDir = targetTransform.InverseTransformDirection((camPos - targetPos).normalized);

        cameraTransform.position = camPos; 
        cameraTransform.LookAt(targetTransform.position, targetTransform.TransformDirection(startUp));

        // LateUpdate's first frame compares against this placement rather than an unset vector.
        prevTargetToCameraDir = targetToCameraDir;
    }

    /// <summary>
    /// Вычисляет ось и угол поворота трекбола по смещению точки на экране.
    /// </summary>
    /// <param name="screenPos1">Первая проекционная точка</param>
    /// <param name="screenPos2">Вторая проекционная точка</param>
    /// <param name="pss">Коэффициент радиуса трекбола</param>
    /// <param name="ortho">Выходной параметр. Ось, вокруг которой следует вращать систему</param>
    /// <param name="angle">Выходной параметр. Угол поворота</param>
    /// <returns>false, если точка вне трекбола или смещение нулевое</returns>
    private static bool CalcOrthoAndAngle(Vector2 screenPos1, Vector2 screenPos2, float pss, ref Vector3 ortho, ref float angle)
    {
        Vector2[] dp = new Vector2[3];
        double[] ndc_x = new double[3];
        double[] ndc_y = new double[3];
        double[] ndc_z = new double[3];

        // Центр экрана (экранные координаты)
        Vector2 center = new Vector2(Screen.width / 2, Screen.height / 2);

        // Радиус сферы трекбола в пикселах
        double Rp = pss * System.Math.Min(Screen.width, Screen.height) / 2.0f;

        Vector2[] pos = new Vector2[3] { screenPos1, screenPos2, (screenPos1 + screenPos2) / 2.0f };

        // Вычислить смещения от центра
        for (int i = 0; i < 3; i++)
            dp[i] = pos[i] - center;

        // Проверить, попала ли точка в трекбол
        Rp = System.Math.Max(Rp, System.Math.Max(Screen.width, Screen.height) / 2.0);

        // With pss 1 on a 1920x1080 screen, Rp starts at 540 and is raised to 960. A touch is then
        // rejected only beyond 960 px from the center, e.g. near a corner about 1101 px away.
        if (dp[0].magnitude > Rp || dp[1].magnitude > Rp)
        {
            return false;
        }

        // Передвижение в координатах NDC 
        // (интервал [-1, 1], начало координат в центре экрана)
        for (int i = 0; i < 3; i++)
        {
            ndc_x[i] = dp[i].x / Rp;
            ndc_y[i] = dp[i].y / Rp; 
        }

        // Проекция на сферу
        for (int i = 0; i < 3; i++)
        {
            // Lifts each point onto the unit sphere's -z hemisphere; the radius check above keeps
            // the radicand non-negative for both drag ends.
            ndc_z[i] = -System.Math.Sqrt(1 - ndc_x[i] * ndc_x[i] - ndc_y[i] * ndc_y[i]);
        }

        // Перпендикуляр к отрезку в проекционной плоскости
        double x = screenPos1.y - screenPos2.y;
        // (x, y) is the drag turned 90 degrees counterclockwise and becomes the rotation axis in
        // camera space.
        double y = screenPos2.x - screenPos1.x;
        double l = System.Math.Sqrt(x * x + y * y);

        // Направление сдвига
        double dirx = screenPos2.x - screenPos1.x;
        double diry = screenPos2.y - screenPos1.y;
        double dirLen = System.Math.Sqrt(dirx * dirx + diry * diry);
        dirx /= dirLen;
        diry /= dirLen;

        // Если перпендикуляр не определён, то выход
        if (l == 0)
        {
            return false;
        }

        // Нормировка перпендикуляра
        x /= l;
        y /= l;

        // Выбор перпендикуляра, соответствующего направлению сдвига
        ortho.x = (float)x;
        ortho.y = (float)y;
        ortho.z = 0;

        // Выполнить проекцию концов сдвига на ось вращения
        double q = (x * -diry + y * dirx);
        double w = ndc_x[0] * -diry + ndc_y[0] * dirx; //proj_y
        double e = w / q;

        double s1 = x * e;
        double s2 = y * e;
        ndc_x[0] -= s1;
        ndc_y[0] -= s2;

        ndc_x[1] -= s1;
        ndc_y[1] -= s2;

        // z is kept, so the flattened points are no longer unit length and are normalized before
        // the dot product.
        double len1 = System.Math.Sqrt(ndc_x[0] * ndc_x[0] +
            ndc_y[0] * ndc_y[0] + ndc_z[0] * ndc_z[0]);

        double len2 = System.Math.Sqrt(ndc_x[1] * ndc_x[1] +
            ndc_y[1] * ndc_y[1] + ndc_z[1] * ndc_z[1]);

        ndc_x[0] /= len1;
        ndc_y[0] /= len1;
        ndc_z[0] /= len1;

        ndc_x[1] /= len2;
        ndc_y[1] /= len2;
        ndc_z[1] /= len2;

        // Расчёт угла поворота
        angle = (float)(System.Math.Acos(ndc_x[0] * ndc_x[1] +
            ndc_y[0] * ndc_y[1] + ndc_z[0] * ndc_z[1]) * 180.0 / System.Math.PI);

        // Stays 1 unless pss exceeds 1; OnGestureMove passes 1. Above 1, a quadratic in pss scales
        // the angle, with its own coefficients for iOS and Android players.
        float angleCoef = 1;

        if (pss > 1) 
        {
            float pk1 = 0.0369f, pk2 = -0.3958f, pk3 = 1.3589f;
            float pss2 = pss * pss;
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.Android)
                angleCoef = pk1 * pss2 + pk2 * pss + pk3;
            else
                angleCoef = -0.0168f * pss * pss - 0.008f * pss + 1.0247f;
        }

        angle = angle * angleCoef;
        return true;
    }

    Vector3 CheckCameraCollision2(Vector3 oldCameraPosition, Vector3 targetPosition, Vector3 realCameraPosition, Vector3 prevRealCameraPosition, float radius)
    {
        return realCameraPosition;
    }

    /// <summary>
    /// Moves the camera from oldCameraPosition toward realCameraPosition while staying radius away
    /// from colliders; delta is how far the wanted position moved since the previous frame.
    /// </summary>
    static Vector3 CheckCameraCollision(Vector3 oldCameraPosition, Vector3 targetPosition, Vector3 realCameraPosition, Vector3 prevRealCameraPosition, float radius)
    {
        Vector3 delta = realCameraPosition - prevRealCameraPosition;
        float deltaLen = delta.magnitude;

        RaycastHit hit;
        RaycastHit wallHit;

        // Назначение камеры скачком перебросило её через препятствие
        if (Physics.Linecast(oldCameraPosition, realCameraPosition, out hit))
        {
            Vector3 dir;
            if (deltaLen > 0.00001f)
                dir = delta / deltaLen;
            else
                dir = Vector3.zero;

            Vector3 forwardCameraPosition = oldCameraPosition + delta;
            // Кам на стене
            if (Physics.Linecast(oldCameraPosition, forwardCameraPosition, out wallHit))
            { 
                // Вычислить вектор вдоль стены
                Vector3 dirOrtho = Vector3.Cross(wallHit.normal, Vector3.Cross(wallHit.normal, dir));
                // n x (n x dir) is dir's component along the wall, negated. For example, dir
                // (0.71, 0, 0.71) against normal (-1, 0, 0) gives a slide direction of (0, 0, 1).
                Vector3 finCameraDir = -dirOrtho.normalized;

                // Конечная позиция кам так, чтобы она была в необходимом направлении вдоль стены и не выходила за её границы
                Vector3 finCameraPosition = wallHit.point + wallHit.normal * radius + finCameraDir * deltaLen;

                // Скорректировать, если препятствие
                if (Physics.Linecast(oldCameraPosition, finCameraPosition, out wallHit))
                    finCameraPosition = oldCameraPosition;

                return finCameraPosition;
            }

            if (Physics.Raycast(oldCameraPosition, dir, out wallHit, float.MaxValue))
            {
                float dot = Mathf.Abs(Vector3.Dot(wallHit.normal, dir));
                // The hit and the step's end lie on the same ray, so scaling their distance by |n
                // . dir| gives the gap to the wall's plane along its normal.
                float d = (wallHit.point - forwardCameraPosition).magnitude * dot;
                if (d < radius)
                {
                    Vector3 dirOrtho = Vector3.Cross(wallHit.normal, Vector3.Cross(wallHit.normal, dir));
                    Vector3 normal = -dirOrtho.normalized;
                    Vector3 finCameraPosition = wallHit.point + wallHit.normal * radius + normal * deltaLen;

                    if (Physics.Linecast(oldCameraPosition, finCameraPosition, out wallHit))
                        finCameraPosition = oldCameraPosition;

                    return finCameraPosition;
                }
            }

            return hit.point + hit.normal * radius;
        }
        else
        {
            Vector3 deltaDir = realCameraPosition - oldCameraPosition;
            float deltaDirLen = deltaDir.magnitude;
            if (deltaDirLen > 0.00001f)
                deltaDir /= deltaDirLen;
            else
                deltaDir = Vector3.zero;

            // With no obstacle, the camera closes the gap by at most twice this frame's step; e.g.
            // a step of 0.1 with the camera 1.0 away moves it 0.2.
            return oldCameraPosition + deltaDir * Mathf.Min(deltaLen * 2, deltaDirLen);
        }
    }

    public void OnGestureZoom(float delta)
    {
        // Subtracts from the previous Target, not the eased distance, so quick zooms accumulate.
        // For example, Target 2 with delta 0.5 gives 1.5, and delta 3 clamps to minDistance 1.
        cameraDistance.Target = Mathf.Clamp(cameraDistance.Target - zoomCoeficient * delta, minDistance, maxDistance);
        cameraDistance.Update();
    }

    public void OnGestureMove(TouchEvents.MoveInfo info)
    {
        Vector3 pos = info.positions[0];
        Vector3 dpos = info.deltaPositions[0];

        Vector3 ortho = Vector3.zero;
        float angle = 0;
        // pos - dpos is where the first touch was on the previous frame.
        if (!CalcOrthoAndAngle(pos - dpos, pos, 1, ref ortho, ref angle))
        {
            Debug.Log("CalcOrthoAndAngle fail");
            return;
        }

        // The axis comes out in camera space and is carried through world space into the target's
        // local space, where the rotator's vector lives.
        ortho = cameraTransform.TransformDirection(ortho);
        ortho = targetTransform.InverseTransformDirection(ortho);
        // SmoothRotate must come before Update: it reads the spline's progress to fold any
        // unfinished turn into this one before Update restarts the spline.
        targetCameraRotator.SmoothRotate(Quaternion.AngleAxis(angle, ortho));
        targetCameraRotator.Update();
    }

    public void OnGestureMove2(TouchEvents.MoveInfo info)
    {
    }

    public void OnGestureSwirl(float angle)
    {
        // The gesture angle is in radians; it is negated, converted to degrees and applied about
        // the view direction in target-local space.
        Quaternion r = Quaternion.AngleAxis(-angle * Mathf.Rad2Deg, targetTransform.InverseTransformDirection(cameraTransform.forward)); 
        cameraUpRotator.SmoothRotate(r);
        cameraUpRotator.Update();
    }

    public void MoveTo(Vector3 dir, Vector3 up, float distance)
    {
        // The rotation is computed from each rotator's present vector, so an idle rotator ends on
        // dir and up.
        Quaternion rot = Quaternion.FromToRotation(targetCameraRotator.CurrentVector, dir);
        targetCameraRotator.SmoothRotate(rot);
        targetCameraRotator.Update();

        rot = Quaternion.FromToRotation(cameraUpRotator.CurrentVector, up);
        cameraUpRotator.SmoothRotate(rot);
        cameraUpRotator.Update();

        cameraDistance.Target = Mathf.Clamp(distance, minDistance, maxDistance);
        cameraDistance.Update();
    }

    public void MoveToStartPosition()
    {
        MoveTo(startDir, startUp, startCameraDistance);
    }

    void LateUpdate()
    {
        Vector3 targetPos = targetTransform.position;
        Vector3 camPos = targetPos + targetTransform.TransformDirection(targetCameraRotator.CurrentVector) * cameraDistance.Current;

        Vector3 targetToCameraDir = targetTransform.InverseTransformDirection((camPos - targetPos).normalized);

        // While no twist is easing, up is turned by the same rotation that moved the orbit
        // direction since the last frame, so the roll follows the orbit.
        if (cameraUpRotator.IsComplete)
        {
            cameraUpRotator.Rotate(Quaternion.FromToRotation(prevTargetToCameraDir, targetToCameraDir));
        }
        cameraTransform.position = camPos;
        cameraTransform.LookAt(targetTransform.position, targetTransform.TransformDirection(cameraUpRotator.CurrentVector));

        // Reading back the camera's real up after LookAt keeps the stored up at right angles to
        // the view.
        if (cameraUpRotator.IsComplete)
            cameraUpRotator.CurrentVector = targetTransform.InverseTransformDirection(cameraTransform.up);

        prevTargetToCameraDir = targetToCameraDir;
    }
}
