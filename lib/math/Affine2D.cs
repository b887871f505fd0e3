/*
 * Applies scale, then rotation in radians, then translation to 2D points. One overload builds and
 * transforms a rectangle's four corners about a pivot; the other transforms an array in place
 * about the origin. Rotation and translation start at zero, and only scale has a setter.
 */
using UnityEngine;

namespace lib.math {
    public class Affine2D {
        private Vector2 translate_;
        private Vector2 scale_;
        private float rotate_;

        public Affine2D() {
            translate_ = Vector2.zero;
            scale_ = Vector2.one;
            rotate_ = 0.0f;
        }

        // x, y = target global left up pos
        public Vector2[] transform(float x, float y, float width, float height, float centerX, float centerY ) {
            // Corners (0,0), (w,0), (0,h) and (w,h) are made relative to the pivot, so scale and
            // rotation act about it. The last loop moves them back and adds x, y and translate_.
            // Example: width 10, height 4, pivot (5,2), scale 2, x=y=0: corner (-5,-2) becomes
            // (-10,-4), then (-5,-2).
            Vector2[] coords = new Vector2[]{
                        new Vector2( -centerX, -centerY ), new Vector2( -centerX +width, -centerY ),
                        new Vector2( -centerX, -centerY +height ), new Vector2( -centerX +width, -centerY +height )
            };


            // scale, rotate
            if( !floatEquals( scale_.x, 1.0f ) || !floatEquals( scale_.y, 1.0f ) ) {
                for( int i=0 ; i<4 ; i++ ) {
                    coords[i].x *= scale_.x;
                    coords[i].y *= scale_.y;
                }
            }

            if( !floatEquals( rotate_, 0.0f ) ) {
                float sin = Mathf.Sin(rotate_);
                float cos = Mathf.Cos(rotate_);
                for( int i=0 ; i<4 ; i++ ) {
                    float fx = coords[i].x, fy = coords[i].y;
                    coords[i].x = (fx * cos) - (fy * sin);
                    coords[i].y = (fx * sin) + (fy * cos);
                }
            }

            for( int i=0 ; i<4 ; i++ ) {
                coords[i].x += (translate_.x + centerX + x);
                coords[i].y += (translate_.y + centerY + y);
            }

            return coords;
        }

        /// <summary>
        /// Changes the array in place with no pivot or offset, unlike the rectangle overload.
        /// </summary>
        public void transform( Vector2[] coords ) {
            float sin = 0.0f;
            float cos = 0.0f;

            bool do_rotate = !floatEquals( rotate_, 0 );
            bool do_scale = (!floatEquals( scale_.x, 1.0f ) || !floatEquals( scale_.y, 1.0f ));

            // rotate data
            if( !floatEquals( rotate_, 0 ) ) {
                sin = Mathf.Sin(rotate_);
                cos = Mathf.Cos(rotate_);
            }

            // 拡大率をセット
            for( int i=0 ; i<coords.Length ; i++ ) {
                if( do_scale ){
                    coords[i].x *= scale_.x;
                    coords[i].y *= scale_.y;
                }

                // 回転
                if( do_rotate ) {
                    float fx = coords[i].x, fy = coords[i].y;
                    coords[i].x = (fx * cos) - (fy * sin);
                    coords[i].y = (fx * sin) + (fy * cos);

                }
                
                coords[i].x += translate_.x;
                coords[i].y += translate_.y;
            }

        }

        public Vector2 scale {
            set{
                scale_ = value;
            }
        }

        /// <summary>
        /// float.Epsilon is the smallest positive float, so this is true only for practically
        /// identical values. It only decides whether a step can be skipped.
        /// </summary>
        private bool floatEquals( float a, float b ) {
            return Mathf.Abs(a - b) < float.Epsilon;
        }


    }


}
