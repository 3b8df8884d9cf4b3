using UnityEngine;

/// <summary>
/// Сглаживающая кривая Эрмита: по времени Time.time возвращает значение от 0 до 1 за заданную длительность.
/// </summary>
public struct HermiteSpline
{
    // Параметры сплайна
    private float timeBegin;
    private float timeEnd;
    private float duration;
    private float startDT;
    private float weightTime;   // Доля длительности, к которой значение достигает weight
    private float weight;      // Значение сплайна в момент weightTime

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="duration">Длительность</param>
    /// <param name="weightTime">Доля длительности, к которой значение достигает weight</param>
    /// <param name="weight">Значение сплайна в момент weightTime</param>
    public HermiteSpline(float duration, float weightTime, float weight)
    {
        this.duration = duration;
        this.weightTime = weightTime;
        this.weight = weight;
        timeBegin = 0;
        timeEnd = 0;
        startDT = 0;
    }

    /// <summary>
    /// Возвращает состояние активности структуры.
    /// </summary>
    public bool IsActive
    {
        get
        {
            // Start and end both at zero means stopped, which is the state after construction and
            // after Reset.
            return !(timeBegin == timeEnd);
        }
    }

    /// <summary>
    /// Запускает сплайн заново с текущего момента; если он уже активен, сохраняет текущую скорость.
    /// </summary>
    /// <returns>Значение в момент перезапуска</returns>
    public float Change()
    {
        float T, T3, z, mz, dz, dmz;
        float result, progress;

        // Если сплайн не активен, начать с нулевой скоростью
        if (!IsActive)
        {
            // Отменить скорость в начале
            startDT = 0;
            timeBegin = Time.time;
            timeEnd = timeBegin + duration;
            return GetValue();
        }

        // Выбор участка сплайна
        T = timeEnd - timeBegin;
        progress = Mathf.Clamp01((Time.time - timeBegin) / T);
        // The curve has two Hermite parts joined at weightTime; with 0.6 and 0.9 it reaches 0.9 at
        // 60 percent of the duration.
        if (progress <= weightTime)
        {
            T *= weightTime;
            progress /= weightTime;
            z = 0;
            mz = weight;
            dz = startDT;
            dmz = weight;
        }
        else
        {
            T *= 1 - weightTime;
            // Here weightTime must be below 1, or this divides by zero.
            progress = (progress - weightTime) / (1 - weightTime);
            z = weight;
            mz = 1;
            dz = weight;
            dmz = 0;
        }

        float t2 = progress * progress;
        T3 = t2 * progress;
        float h00 = 2 * T3 - 3 * t2 + 1;
        float h10 = 1 - h00;
        float h01 = T3 - 2 * t2 + progress;
        float h11 = T3 - t2;
        float dh00 = 6 * t2 - 6 * progress;
        float dh10 = -6 * t2 + 6 * progress;
        float dh01 = 3 * t2 - 4 * progress + 1;
        float dh11 = 3 * t2 - 2 * progress;

        // Вычислить значение
        result = z * h00 + mz * h10 + T * dz * h01 + T * dmz * h11;
        
        // Вычисление следующей скорости в начале
        startDT = (z * dh00 + mz * dh10) / T + dz * dh01 + dmz * dh11;

        timeBegin = Time.time;
        timeEnd = timeBegin + duration;
        return result;
    }

    /// <summary>
    /// Останавливает сплайн.
    /// </summary>
    public void Reset()
    {
        timeBegin = timeEnd = 0;
    }

    /// <summary>
    /// Вычисляет значение для текущего времени. По завершении останавливает сплайн.
    /// </summary>
    /// <returns>Результат вычислений</returns>
    public float GetValue()
    {
        float T, z, mz, dz, dmz;
        float z1;
        float progress;

        z1 = 0;
        T = duration;
        // Progress is measured against the full duration, clamped to 0..1, so calls after the end
        // still give the end value.
        progress = Mathf.Clamp01((Time.time - timeBegin) / T);
        if (progress <= weightTime)
        {
            T *= weightTime;
            progress /= weightTime;
            z = 0;
            mz = weight;
            dz = startDT;
            dmz = weight;
        }
        else
        {
            T *= 1 - weightTime;
            progress = (progress - weightTime) / (1 - weightTime);
            z = weight;
            mz = 1;
            dz = weight;
            dmz = 0;
        }

        // Высчитать значение
        float t2 = progress * progress;
        float T3 = t2 * progress;
        float h00 = 2 * T3 - 3 * t2 + 1;
        float h10 = -2 * T3 + 3 * t2;
        float h01 = T3 - 2 * t2 + progress;
        float h11 = T3 - t2;
        z1 = z * h00 + mz * h10 + T * dz * h01 + T * dmz * h11;

        // Once the end is reached the spline stops, so IsActive becomes false and the owners
        // report complete.
        if (progress >= 1)
        {
            Reset();
        }

        return z1;
    }
}
