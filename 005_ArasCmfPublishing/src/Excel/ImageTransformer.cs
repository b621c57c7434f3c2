/*
 * Fits an image into a rectangle without distortion: it uses the smaller of the two axis scales,
 * truncates the scaled size to whole units and centres it. For example, a 200×100 rectangle and a
 * 400×100 image give scale 0.5, size 200×50 and offset (0,25).
 */
using System;
using System.Linq;
using System.Drawing;

namespace Aras.Cmf.Publishing.Excel
{
    public static class ImageTransformer
    {
        public static TransformInfo Transform(int rectSizeX, int rectSizeY, int imageSizeX, int imageSizeY)
        {
            double scaleX = (double)rectSizeX/imageSizeX;
            double scaleY = (double)rectSizeY/imageSizeY;

            double defaultScale = Math.Min((double)rectSizeX / imageSizeX, (double)rectSizeY / imageSizeY);

            int newSizeX = (int)(imageSizeX*defaultScale);
            int newSizeY = (int)(imageSizeY * defaultScale);

            int offsetX = (rectSizeX - newSizeX)/2;
            int offsetY = (rectSizeY - newSizeY)/2;

            return new TransformInfo 
            {
                Offset = new Point(offsetX,offsetY),
                Size = new Point(newSizeX,newSizeY) 
            };
        }
    }
}
