/*
 * Dilates a generic row-major image (index h*width+w), starting from a copy of the input. Every
 * non-empty contour pixel stamps the kernel around itself. Each covered result cell keeps the
 * kernel value if the supplied Comparison ranks the cell's current value below it. A contour pixel
 * has at least one, but not all, of its 4-neighbours empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
public class Dilation<T>
{
    T[] result;
    int wi;
    int hi;

    public Dilation(Func<T, bool> isEmpty, Comparison<T> comparison, Func<T, T> mark)
    {
        Mark = mark;
        IsEmpty = isEmpty;
        Compare = comparison;
        neighbors = new List<T>(4);
    }
    public T[] Morph(T[] image, int iWidth, int iHeight, T[] kernel, int kWidth, int kHeight)
    {
        var start = DateTime.Now;
        wi = iWidth;
        hi = iHeight;
        result = new T[wi * hi];
        image.CopyTo(result, 0);

        var allTasks = new List<Task>(wi * hi);

        for (int h = 0; h < hi; h++)
        {
            for (int w = 0; w < wi; w++)
            {
                var color = image[h * wi + w];
                // Emptiness and contour tests read the untouched input, so pixels written during
                // this pass do not spread further.
                if (IsEmpty(color) || !IsContour(image, w, h)) continue;

                Process(w, h, kernel, kWidth, kHeight);
            }
        }

        Task.WaitAll(allTasks.ToArray());

        var duration = (DateTime.Now - start).TotalSeconds;
        Debug.Log(string.Format("Morph duration: {0}", duration));
        return result;
    }

    void Process(int w, int h, T[] kernel, int wk, int hk)
    {
        // Centers the kernel: a 3x3 kernel at (5,5) covers columns and rows 4 to 6.
        int shiftW = w - wk / 2;
        int shiftH = h - hk / 2;
        for (int kh = 0; kh < hk; kh++)
        {
            for (int kw = 0; kw < wk; kw++)
            {
                var kc = kernel[kh * wk + kw];
                if (IsEmpty(kc)) continue;
                // Kernel cells that fall outside the image are clamped onto the nearest edge
                // rather than skipped, so an edge cell can receive several kernel values.
                int rw = Mathf.RoundToInt(Mathf.Clamp(kw + shiftW, 0, wi - 1));
                int rh = Mathf.RoundToInt(Mathf.Clamp(kh + shiftH, 0, hi - 1));
                lock (result)
                {
                    var cc = result[rh * wi + rw];
                    if (Compare(cc, kc) < 0)
                    {
                        result[rh * wi + rw] = kc;
                    }
                }
            }
        }
    }

    List<T> neighbors;

    readonly Func<T, bool> IsEmpty;
    readonly Comparison<T> Compare;
    readonly Func<T, T> Mark;

    bool IsContour(T[] image, int w, int h)
    {
        neighbors.Clear();
        if (w > 0) neighbors.Add(image[h * wi + (w - 1)]);
        if (w < wi - 1) neighbors.Add(image[h * wi + (w + 1)]);
        if (h > 0) neighbors.Add(image[(h - 1) * wi + w]);
        if (h < hi - 1) neighbors.Add(image[(h + 1) * wi + w]);

        var emptyz = 0;
        for (int i = 0; i < neighbors.Count; i++)
        {
            if (IsEmpty(neighbors[i])) emptyz++;
        }
        // Interior pixels (no empty neighbour) and isolated pixels (all neighbours empty) are
        // excluded. A corner pixel has only 2 neighbours, so one empty neighbour qualifies it.
        return emptyz > 0 && emptyz < neighbors.Count;
    }

}
