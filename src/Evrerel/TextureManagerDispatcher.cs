/*
 * Turns space-separated string messages into calls on QLoader's static entry points; its method
 * names match those QLoader registers as callbacks on Android.
 */
using System;
using UnityEngine;

namespace Evrerel
{
    public class TextureManagerDispatcher : MonoBehaviour
    {
        public void LoadedTextureCallback(string msg)
        {
            // Split with no arguments splits on whitespace, and Convert.ToInt16 throws on text
            // outside the short range.
            var args = msg.Split();
            int sync = Convert.ToInt16(args[0]);
            QLoader.OnTextureLoadedStatic(sync != 0);
        }

        public void ReadTextureDataCallback(string msg)
        {
            var args = msg.Split();
            // Example: 512 256 1 0 gives a 512 by 256 texture with alpha and no error.
            int width = Convert.ToInt16(args[0]);
            int height = Convert.ToInt16(args[1]);
            int alpha = Convert.ToInt16(args[2]);
            int error = Convert.ToInt16(args[3]);
            // On a nonzero error the current item is dropped and the queue moves on.
            if (error == 0)
            {
                QLoader.OnDataLoadedStatic(width, height, alpha);
            }
            else
            {
                QLoader.OnDataFailedStatic();
            }
        }
    }
}
