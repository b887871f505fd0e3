/*
 * Computes per-axis factors that map a width×height pixel image onto an orthographic camera view,
 * corrected for screen aspect by an attach mode, and applies them to a Transform as scale plus
 * centering offset. The constructor takes the camera from the renderer and the correction from
 * scale, which reads screen sizes from Setting; Null leaves Transforms untouched.
 */
using lib.system;
using UnityEngine;

namespace lib.sprite
{

public class DotByDot
{
    protected DotByDot(){}

    public DotByDot(Renderer2D renderer, int width, int height)
    {
        var cam = renderer.getCamera();
        cam.ResetAspect();

        // y is negative so pixel rows running down map to world y running up; orthographicSize 5
        // and height 480 give -5/240. The shift halves with integer division.
        y_ = -cam.orthographicSize/(height >> 1);
        x_ = cam.orthographicSize * cam.aspect/(width >> 1);

        halfWidth_ = width >> 1;
        halfHeight_ = height >> 1;

        Vector2 v = scale(width, height, renderer.attachType);

        x_ = x_ * v.x;
        y_ = y_ * v.y;

        // A zero half-size (width or height below 2) divides by zero; a NaN or infinite result
        // falls back to unit scale.
        if(float.IsNaN(x_) || float.IsInfinity(x_))
            x_ = 1;
        if(float.IsNaN(y_) || float.IsInfinity(y_))
            y_ = 1;
    }

    /// <summary>
    /// When screen and image widths differ, both heights are brought to a common width before
    /// comparing. Example: screen 1280×720, image 640×480 gives scaleW 2, textureH 960 &gt; 720, so
    /// kDefault sets scaleX = 640*720/480 * inverseScreenWidth.
    /// </summary>
    public static Vector2 scale(float width, float height, Renderer2D.AttachType attach)
    {
        Setting setting = Setting.instance();

        float scaleW = 1;
        float screenH = setting.screenHeight;
        float textureH = height;

        if(setting.screenWidth > width)
        {
            scaleW = setting.screenWidth/width;
            textureH = textureH * scaleW;
        }
        else if(setting.screenWidth < width)
        {
            scaleW = width/setting.screenWidth;
            screenH = screenH * scaleW;
        }

        float scaleX = 1.0f;
        float scaleY = 1.0f;

        if(attach == Renderer2D.AttachType.kDefault)
        {
            if(screenH < textureH)
                scaleX = width*setting.screenHeight/height * setting.inverseScreenWidth;
            else
                scaleY = height*setting.screenWidth/width * setting.inverseScreenHeight;
        }
        else if(attach == Renderer2D.AttachType.kHorizontal)
        {
            scaleY = height*setting.screenWidth/width * setting.inverseScreenHeight;
        }
        else if(attach == Renderer2D.AttachType.kVertical)
        {
            scaleX = width*setting.screenHeight/height * setting.inverseScreenWidth;
        }
        return new Vector2(scaleX, scaleY);
    }

    public virtual void transform(Transform transform)
    {
        // Shifts by minus half the scaled size so the image is centered on the starting position.
        transform.Translate(-halfWidth_ * x_, -halfHeight_ * y_, 0);
        transform.localScale = new Vector3(x_, y_, 1);
    }

    public virtual void transformVInverse(Transform transform)
    {
        transform.Translate(-halfWidth_ * x_, -halfHeight_ * y_, 0);
        transform.localScale = new Vector3(x_, y_, 1);
        transform.localRotation = Quaternion.Euler(0, 0, 0);
    }

    public override string ToString()
    {
        return string.Format("{0}, {1}", x_, y_);
    }

    float x_ = 0;
    float y_ = 0;
    int halfWidth_;
    int halfHeight_;

    /// <summary>
    /// Its factors stay 0 and both transforms do nothing.
    /// </summary>
    public class Null : DotByDot
    {
        public Null():base(){}

        public override void transform(Transform transform)
        {}

        public override void transformVInverse(Transform transform)
        {}
    }
}

}
