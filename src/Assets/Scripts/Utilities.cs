/*
 * Static helpers for a Unity game, with no shared state. They cover resampling a texture with one
 * of three filters, scaling a colour, merging, overlap, containment and push-out tests on
 * axis-aligned rectangles, clamping an angle to a wrapped range, and setting a layer across a
 * hierarchy. Most of the code is typed array helpers that grow, search or shrink a fixed-size
 * array by building a new one, so callers must store the returned array. Each RemoveElement
 * overload that takes a value first checks for a match, through ArrayContains or Array.Exists, and
 * returns the input unchanged when there is none.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace AlriVex
{
    public static class Utilities
    {
        /// <summary>
        /// Each value equals its edge length in pixels, so casting a member to int gives the size
        /// directly, for example (int)TextureSize.size_512 is 512.
        /// </summary>
        public enum TextureSize { size_64 = 64, size_128 = 128, size_256 = 256, size_512 = 512, size_1024 = 1024, size_2048 = 2048, size_8192 = 8192 }
        /// <summary>
        /// Chooses the sampling branch in ResizeTexture: Nearest copies one source pixel, Biliner
        /// blends the four surrounding pixels, and Average takes the mean of the source block that
        /// each destination pixel covers.
        /// </summary>
        public enum ImageFilterMode { Nearest = 0, Biliner = 1, Average = 2 }

        public const string NULL_STRING = "-1";

        /// <summary>
        /// Builds and returns a new RGBA32 texture without mipmaps, scaled by pScale on both axes,
        /// and leaves pSource untouched. Every destination pixel is mapped back to a fractional
        /// source coordinate and then sampled by the branch that pFilterMode selects. The source
        /// must be CPU-readable, because its pixels are read with GetPixels.
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float pScale)
        {
            // Reads mip level 0 only, as one flat row-major array where index = y * width + x.
            Color[] texColors = pSource.GetPixels(0);
            Vector2 sourceSize = new Vector2(pSource.width, pSource.height);

            // Each dimension is rounded to the nearest whole pixel. For example, a 256x128 source
            // at pScale 0.5 gives 128x64.
            Vector2 newSize = new Vector2(Mathf.RoundToInt(pSource.width * pScale), Mathf.RoundToInt(pSource.height * pScale));
            Texture2D newTexture = new Texture2D((int)newSize.x, (int)newSize.y, TextureFormat.RGBA32, false);

            int newlength = (int)newSize.x * (int)newSize.y;
            Color[] newTexColors = new Color[newlength];
            // Source pixels per destination pixel on each axis, for example 2 when halving. Only
            // the Average branch uses it, as the width of its sampling window.
            Vector2 ratio = new Vector2(sourceSize.x / newSize.x, sourceSize.y / newSize.y);

            Vector2 px = new Vector2();

            for (int i = 0; i < newlength; i++)
            {
                // Turns the flat index back into a column and a row. With newSize.x = 128, i = 130
                // gives x = 2 and y = 1.
                float x = i % newSize.x;
                float y = Mathf.Floor(i / newSize.x);

                // Maps the destination pixel into source space. Continuing the 256-to-128 example,
                // x = 2 becomes px.x = 2 / 128 * 256 = 4.
                px.x = (x / newSize.x) * sourceSize.x;
                px.y = (y / newSize.y) * sourceSize.y;

                if (pFilterMode == ImageFilterMode.Nearest)
                {
                    // Rounding can land one past the last column or row (for example 255.6 rounds
                    // to 256 on a 256-wide source), so the result is clamped to size - 1 to keep
                    // the index inside texColors.
                    px.x = Mathf.Min((int)(Mathf.Round(px.x)), sourceSize.x - 1);
                    px.y = Mathf.Min((int)(Mathf.Round(px.y)), sourceSize.y - 1);

                    int nearestPxIndex = (int)((px.y * sourceSize.x) + px.x);
                    newTexColors[i] = texColors[nearestPxIndex];
                }
                else if (pFilterMode == ImageFilterMode.Biliner)
                {
                    // The fractional parts become the blend weights. px.x = 4.25 gives fracX =
                    // 0.25, so the right neighbour gets 25% and the left 75%.
                    float fracX = px.x - Mathf.Floor(px.x);
                    float fracY = px.y - Mathf.Floor(px.y);

                    // Floor never exceeds the last index, because px stays below sourceSize. Ceil
                    // can step past it on the last column or row, so only ceil is clamped.
                    float ceilX = Mathf.Min(Mathf.Ceil(px.x), sourceSize.x - 1);
                    float ceilY = Mathf.Min(Mathf.Ceil(px.y), sourceSize.y - 1);

                    // The four neighbours are (floorX, floorY), (ceilX, floorY), (floorX, ceilY)
                    // and (ceilX, ceilY). When px is already whole, floor and ceil match and all
                    // four read the same pixel.
                    int px1 = (int)(Mathf.Floor(px.y) * sourceSize.x + Mathf.Floor(px.x));
                    int px2 = (int)(Mathf.Floor(px.y) * sourceSize.x + ceilX);
                    int px3 = (int)(ceilY * sourceSize.x + Mathf.Floor(px.x));
                    int px4 = (int)(ceilY * sourceSize.x + ceilX);

                    // Interpolates along x on both rows first, then blends the two results along y
                    // by fracY, which is the standard bilinear order.
                    newTexColors[i] = Color.Lerp(Color.Lerp(texColors[px1], texColors[px2], fracX), Color.Lerp(texColors[px3], texColors[px4], fracX), fracY);
                }
                else if (pFilterMode == ImageFilterMode.Average)
                {
                    // The window is ratio wide and centred on px, clamped to the image. The From
                    // bounds are inclusive and the To bounds exclusive. With ratio.x = 2 and px.x
                    // = 4 it covers columns 3 and 4.
                    int xFrom = (int)Mathf.Max(Mathf.Floor(px.x - (ratio.x * 0.5f)), 0);
                    int xTo = (int)Mathf.Min(Mathf.Ceil(px.x + (ratio.x * 0.5f)), sourceSize.x);
                    int yFrom = (int)Mathf.Max(Mathf.Floor(px.y - (ratio.y * 0.5f)), 0);
                    int yTo = (int)Mathf.Min(Mathf.Ceil(px.y + (ratio.y * 0.5f)), sourceSize.y);

                    Color col = new Color();
                    float div = 0.0f;

                    for (int g = yFrom; g < yTo; g++)
                    {
                        for (int h = xFrom; h < xTo; h++)
                        {
                            col += texColors[(int)((g * sourceSize.x) + h)];
                            div += 1;
                        }
                    }

                    // Divides the summed colour by the number of pixels read. Because ceil(p +
                    // r/2) is greater than floor(p - r/2) whenever the ratio is positive, the
                    // window holds at least one pixel and div is at least 1.
                    newTexColors[i] = col / div;
                }
            }

            // SetPixels fills the new texture in the same row-major order used to build
            // newTexColors. Apply then pushes the CPU-side pixels to the GPU, and without it the
            // texture would not show the change when rendered.
            newTexture.SetPixels(newTexColors);
            newTexture.Apply();

            return newTexture;
        }

        /// <summary>
        /// Scales red, green and blue by the same factor and clamps each to 0..1, leaving alpha
        /// alone. Color is a struct, so the caller's value is not changed. For example, (0.6, 0.2,
        /// 0.1) with coefficient 2 gives (1, 0.4, 0.2).
        /// </summary>
        public static Color Brighten(Color color, float coefficient)
        {
            color.r = Mathf.Clamp01(color.r * coefficient);
            color.g = Mathf.Clamp01(color.g * coefficient);
            color.b = Mathf.Clamp01(color.b * coefficient);
            return color;
        }

        /// <summary>
        /// Returns the smallest rectangle that encloses every group's GetBoundingBox rectangle. The
        /// list must hold at least one group, since the first box seeds the running min and max.
        /// </summary>
        public static Rect GetBoundingBox(List<SignGroup> SGs)
        {
            Rect[] boundBoxes = new Rect[SGs.Count];
            for (int i = 0; i < boundBoxes.Length; i++)
                boundBoxes[i] = SGs[i].GetBoundingBox;

            float minx = boundBoxes[0].xMin;
            float maxx = boundBoxes[0].xMax;
            float miny = boundBoxes[0].yMin;
            float maxy = boundBoxes[0].yMax;
            for (int i = 1; i < boundBoxes.Length; i++)
            {
                if (boundBoxes[i].xMin < minx) minx = boundBoxes[i].xMin;
                if (boundBoxes[i].xMax > maxx) maxx = boundBoxes[i].xMax;
                if (boundBoxes[i].yMin < miny) miny = boundBoxes[i].yMin;
                if (boundBoxes[i].yMax > maxy) maxy = boundBoxes[i].yMax;
            }

            // MinMaxRect rebuilds the rectangle from its edges. For example, boxes spanning x 0..2
            // and 1..5 merge to x 0..5, width 5.
            return Rect.MinMaxRect(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Same union as the SignGroup overload, applied directly to rectangles. An empty list
        /// fails on boxes[0].
        /// </summary>
        public static Rect GetBoundingBox(List<Rect> boxes)
        {
            float minx = boxes[0].xMin;
            float maxx = boxes[0].xMax;
            float miny = boxes[0].yMin;
            float maxy = boxes[0].yMax;
            for (int i = 1; i < boxes.Count; i++)
            {
                if (boxes[i].xMin < minx) minx = boxes[i].xMin;
                if (boxes[i].xMax > maxx) maxx = boxes[i].xMax;
                if (boxes[i].yMin < miny) miny = boxes[i].yMin;
                if (boxes[i].yMax > maxy) maxy = boxes[i].yMax;
            }

            return Rect.MinMaxRect(minx, miny, maxx, maxy);
        }

        public static Vector3 RoundVector(Vector3 v3)
        {
            // Mathf.Round sends values ending in .5 to the nearest even integer, so 2.5 becomes 2
            // and 3.5 becomes 4.
            return new Vector3(Mathf.Round(v3.x), Mathf.Round(v3.y), Mathf.Round(v3.z));
        }

        /// <summary>
        /// Returns Size characters, each drawn uniformly from 26 lowercase letters and 10 digits.
        /// Size 0 gives an empty string.
        /// </summary>
        public static string RandomString(int Size)
        {
            string input = "abcdefghijklmnopqrstuvwxyz0123456789";
            var chars = Enumerable.Range(0, Size)
                                   .Select(x => input[UnityEngine.Random.Range(0, input.Length)]);
            return new string(chars.ToArray());
        }

        /// <summary>
        /// Wraps angle, min and max into [0, 360) and returns either the wrapped angle or one of
        /// the wrapped bounds. Each check subtracts 180 from any value above 180 and flips the
        /// comparison when exactly one of the two values was shifted, so a comparison is made
        /// within half a turn. For example, min 300 and max 60 leave angle 10 as it is, turn 100
        /// into 60, and turn 200 into 300.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {
            angle = Mathf.Repeat(angle, 360);
            min = Mathf.Repeat(min, 360);
            max = Mathf.Repeat(max, 360);
            bool inverse = false;
            var tmin = min;
            var tangle = angle;
            if (min > 180)
            {
                inverse = !inverse;
                tmin -= 180;
            }
            if (angle > 180)
            {
                inverse = !inverse;
                tangle -= 180;
            }
            // Tests whether the angle lies past min. If it does not, the angle snaps to min before
            // the max test runs, so the second pass then checks min against max.
            var result = !inverse ? tangle > tmin : tangle < tmin;
            if (!result)
                angle = min;

            // The max test repeats the same half-turn trick from scratch, so inverse and tangle
            // are reset rather than carried over from the min test.
            inverse = false;
            tangle = angle;
            var tmax = max;
            if (angle > 180)
            {
                inverse = !inverse;
                tangle -= 180;
            }
            if (max > 180)
            {
                inverse = !inverse;
                tmax -= 180;
            }

            result = !inverse ? tangle < tmax : tangle > tmax;
            if (!result)
                angle = max;
            return angle;
        }

        /// <summary>
        /// Sets the layer on go and then on every descendant, depth first. GetChild also returns
        /// inactive children, so they are changed too.
        /// </summary>
        public static void ChangeLayerAll(GameObject go, int layer)
        {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; ++i)
                ChangeLayerAll(go.transform.GetChild(i).gameObject, layer);
        }

        /// <summary>
        /// Shrinks both rectangles by deadzone on every side, then runs an inclusive overlap test,
        /// where shared edges count as touching. Rect is a struct, so the callers' rectangles are
        /// not changed. For example, with deadzone 0.1, x ranges 0..1 and 1..2 become 0.1..0.9 and
        /// 1.1..1.9 and do not collide.
        /// </summary>
        public static bool BoxCollide(Rect boxA, Rect boxB, float deadzone)
        {
            boxA.width -= deadzone * 2;
            boxA.height -= deadzone * 2;
            boxA.position = new Vector2(boxA.position.x + deadzone, boxA.position.y + deadzone);

            boxB.width -= deadzone * 2;
            boxB.height -= deadzone * 2;
            boxB.position = new Vector2(boxB.position.x + deadzone, boxB.position.y + deadzone);

            if (boxA.x + boxA.width >= boxB.x &&
                boxA.x <= boxB.x + boxB.width &&
                boxA.y + boxA.height >= boxB.y &&
                boxA.y <= boxB.y + boxB.height)
                return true;
            return false;
        }

        /// <summary>
        /// True when boxB fits inside boxA grown by deadzone on each side. Edges that meet exactly
        /// still count as inside. A negative deadzone makes the test stricter.
        /// </summary>
        public static bool BoxBWithinBoxA(Rect boxA, Rect boxB, float deadzone)
        {
            if (boxB.xMin >= boxA.xMin - deadzone &&
                boxB.xMax <= boxA.xMax + deadzone &&
                boxB.yMin >= boxA.yMin - deadzone &&
                boxB.yMax <= boxA.yMax + deadzone)
                return true;
            return false;
        }

        /// <summary>
        /// Extension form, called as boxA.BoxBWithinBoxA(boxB). It checks containment with no
        /// tolerance.
        /// </summary>
        public static bool BoxBWithinBoxA(this Rect boxA, Rect boxB)
        {
            return BoxBWithinBoxA(boxA, boxB, 0);
        }

        /// <summary>
        /// Here positions are centres and sizes are full extents. Sizes are halved into
        /// half-extents before the edges are compared. The Vector2 arguments are copies, so the
        /// callers' values are not changed.
        /// </summary>
        public static bool BoxBWithinBoxA(Vector2 posA, Vector2 sizeA, Vector2 posB, Vector2 sizeB)
        {
            sizeA.x *= 0.5f;
            sizeA.y *= 0.5f;
            sizeB.x *= 0.5f;
            sizeB.y *= 0.5f;
            if (posB.x - sizeB.x >= posA.x - sizeA.x &&
                posB.x + sizeB.x <= posA.x + sizeA.x &&
                posB.y - sizeB.y >= posA.y - sizeA.y &&
                posB.y + sizeB.y <= posA.y + sizeA.y)
                return true;
            return false;
        }



        /// <summary>
        /// Sum of the absolute differences on each axis. For example, (0, 0) to (3, -4) gives 7.
        /// </summary>
        public static float ManhattanDistance(Vector2 pA, Vector2 pB)
        {
            return Mathf.Abs(pA.x - pB.x) + Mathf.Abs(pA.y - pB.y);
        }

        public static float ManhattanDistance_Vec3(Vector3 pA, Vector3 pB)
        {
            return Mathf.Abs(pA.x - pB.x) + Mathf.Abs(pA.y - pB.y) + Mathf.Abs(pA.z - pB.z);
        }

        /// <summary>
        /// Returns the shortest axis-aligned offset that moves boxA out of boxB, or zero when they
        /// do not overlap. For example, A spanning x 0..2 and y 0..2 against B spanning x 1.5..4
        /// and y 0..2 gives (-0.5, 0), which shifts A until its right edge meets B's left edge.
        /// </summary>
        public static Vector2 BounceBackAABB(Rect boxA, Rect boxB)
        {
            Vector2 counterVec = new Vector2();
            // When the boxes overlap, left and top are zero or negative (push toward min) and
            // right and bottom are zero or positive (push toward max).
            float left = boxB.xMin - boxA.xMax;
            float right = boxB.xMax - boxA.xMin;
            float top = boxB.yMin - boxA.yMax;
            float bottom = boxB.yMax - boxA.yMin;

            // A gap on either axis means no overlap. Edges that only touch give 0 and fall through
            // to produce a zero-length push.
            if (left > 0.0f || right < 0.0f)
                return Vector2.zero;

            if (top > 0.0f || bottom < 0.0f)
                return Vector2.zero;

            // Each axis keeps the smaller of its two pushes. A tie goes to the positive side,
            // right or bottom.
            if (Mathf.Abs(left) < right)
                counterVec.x = left;
            else
                counterVec.x = right;

            if (Mathf.Abs(top) < bottom)
                counterVec.y = top;
            else
                counterVec.y = bottom;

            // Only the axis with the smaller push survives, so A is nudged along one axis. When
            // both magnitudes are equal, x is zeroed and y is kept.
            if (Mathf.Abs(counterVec.x) < Mathf.Abs(counterVec.y))
                counterVec.y = 0.0f;
            else
                counterVec.x = 0.0f;

            return counterVec;
        }

        /// <summary>
        /// Linear search using string value equality. Returns the first matching index, or -1 when
        /// there is no match or the array is empty.
        /// </summary>
        public static int IndexOf(string[] array, string value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == value)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns a new array one slot longer, with the existing entries copied in order and
        /// element placed last. The input array is untouched. Entries are copied as they are, so
        /// reference types stay shared between old and new arrays. Each call costs time in
        /// proportion to the length, and every overload below works the same way.
        /// </summary>
        public static LineConnection[] AddElementToArray(LineConnection[] array, LineConnection element)
        {
            int i = 0;
            LineConnection[] _newArray = new LineConnection[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static Rect[] AddElementToArray(Rect[] array, Rect element)
        {
            int i = 0;
            Rect[] _newArray = new Rect[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static WorldEvent[] AddElementToArray(WorldEvent[] array, WorldEvent element)
        {
            int i = 0;
            WorldEvent[] _newArray = new WorldEvent[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static Menu[] AddElementToArray(Menu[] array, Menu element)
        {
            int i = 0;
            Menu[] _newArray = new Menu[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static Detector[] AddElementToArray(Detector[] array, Detector element)
        {
            int i = 0;
            Detector[] _newArray = new Detector[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static Vector3[] AddElementToArray(Vector3[] array, Vector3 element)
        {
            int i = 0;
            Vector3[] _newArray = new Vector3[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static LineRenderer[] AddElementToArray(LineRenderer[] array, LineRenderer element)
        {
            int i = 0;
            LineRenderer[] _newArray = new LineRenderer[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        /// <summary>
        /// Same output as DebugLog; both forward the value to Unity's console.
        /// </summary>
        public static void DebugLogSpecial(object value) { Debug.Log(value); }

        public static void DebugLog(object value)
        {
            Debug.Log(value);
        }

        public static void DebugLogError(object value)
        {
            Debug.LogError(value);
        }

        public static void DebugLogWarning(object value)
        {
            Debug.LogWarning(value);
        }

        public static SignGroup[] AddElementToArray(SignGroup[] array, SignGroup element)
        {
            int i = 0;
            SignGroup[] _newArray = new SignGroup[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static Vector2[] AddElementToArray(Vector2[] array, Vector2 element)
        {
            int i = 0;
            Vector2[] _newArray = new Vector2[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static MyEditorGUI[] AddElementToArray(MyEditorGUI[] array, MyEditorGUI element)
        {
            int i = 0;
            MyEditorGUI[] _newArray = new MyEditorGUI[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static Transform[] AddElementToArray(Transform[] array, Transform element)
        {
            int i = 0;
            Transform[] _newArray = new Transform[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static int[] AddElementToArray(int[] array, int element)
        {
            int i = 0;
            int[] _newArray = new int[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static string[] AddElementToArray(string[] array, string element)
        {
            int i = 0;
            string[] _newArray = new string[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static GameObject[] AddElementToArray(GameObject[] array, GameObject element)
        {
            int i = 0;
            GameObject[] _newArray = new GameObject[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        /// <summary>
        /// Wraps int.Parse, which throws for text that is not a valid integer or is out of range.
        /// </summary>
        public static int IntParseFast(string value)
        {
            return int.Parse(value);
        }

        /// <summary>
        /// Accumulates base-10 digits by subtracting 48, the code of '0', from each character. For
        /// example, "123" goes 1, then 12, then 123. Expects ASCII digits only. An empty string
        /// returns 0.
        /// </summary>
        public static int Parse(string value)
        {
            int result = 0;
            for (int i = 0; i < value.Length; ++i)
            {
                result = 10 * result + (value[i] - 48);
            }
            return result;
        }

        public static Prop[] AddElementToArray(Prop[] array, Prop element)
        {
            int i = 0;
            Prop[] _newArray = new Prop[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static NonResetZone[] AddElementToArray(NonResetZone[] array, NonResetZone element)
        {
            int i = 0;
            NonResetZone[] _newArray = new NonResetZone[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static SignFiller[] AddElementToArray(SignFiller[] array, SignFiller element)
        {
            int i = 0;
            SignFiller[] _newArray = new SignFiller[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static Portal[] AddElementToArray(Portal[] array, Portal element)
        {
            int i = 0;
            Portal[] _newArray = new Portal[array.Length + 1];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        /// <summary>
        /// Jagged version: only the outer array grows, and the inner array element is stored by
        /// reference, not copied.
        /// </summary>
        public static string[][] AddElementToArray(string[][] array, string[] element)
        {
            int i = 0;
            string[][] _newArray = new string[array.Length + 1][];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        public static int[][] AddElementToArray(int[][] array, int[] element)
        {
            int i = 0;
            int[][] _newArray = new int[array.Length + 1][];
            for (; i < array.Length; ++i)
                _newArray[i] = array[i];
            _newArray[_newArray.Length - 1] = element;
            return _newArray;
        }

        /// <summary>
        /// Flattens the inner arrays in order into one array. The first pass sizes the result and
        /// the second copies into it. Null inner arrays are skipped in both passes, so {[1, 2],
        /// null, [3]} gives [1, 2, 3] and an empty outer array gives an empty result.
        /// </summary>
        public static int[] CombineArrays(int[][] arrays)
        {
            int size = 0;
            for (int i = 0; i < arrays.Length; ++i)
            {
                if (arrays[i] != null)
                    size += arrays[i].Length;
            }

            int[] newArray = new int[size];

            int offset = 0;
            for (int n = 0; n < arrays.Length; ++n)
            {
                if (arrays[n] != null)
                {
                    for (int i = 0; i < arrays[n].Length; ++i)
                        newArray[offset++] = arrays[n][i];
                }
            }

            return newArray;
        }

        /// <summary>
        /// Linear search by ==. For class types this is reference identity unless the type
        /// overloads the operator. Every ArrayContains overload below follows the same pattern.
        /// </summary>
        public static bool ArrayContains(Prop[] array, Prop element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// GameObject uses Unity's overloaded ==, so a destroyed object compares equal to null
        /// here.
        /// </summary>
        public static bool ArrayContains(GameObject[] array, GameObject element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(Sign[] array, Sign element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(SignFiller[] array, SignFiller element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(Portal[] array, Portal element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(LinkPuzzle[] array, LinkPuzzle element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(MyEditorGUI[] array, MyEditorGUI element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(string[] array, string element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(int[] array, int element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        public static bool ArrayContains(DynamicObject[] array, DynamicObject element)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] == element)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the input array itself when element is absent, so callers can compare references
        /// to tell whether anything was removed. Otherwise the result is one slot shorter and every
        /// entry equal to element is skipped. The new length assumes exactly one match.
        /// </summary>
        public static GameObject[] RemoveElement(GameObject[] array, GameObject element)
        {
            if (!ArrayContains(array, element))
                return array;
            GameObject[] newArray = new GameObject[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static SignGroup[] RemoveElement(SignGroup[] array, SignGroup element)
        {
            // Array.Exists with a lambda does the same membership check that ArrayContains
            // performs in the other overloads.
            if (!Array.Exists(array, e => e == element))
                return array;
            SignGroup[] newArray = new SignGroup[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static LinkPuzzle[] RemoveElement(LinkPuzzle[] array, LinkPuzzle element)
        {
            if (!ArrayContains(array, element))
                return array;
            LinkPuzzle[] newArray = new LinkPuzzle[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static int[] RemoveElement(int[] array, int element)
        {
            if (!ArrayContains(array, element))
                return array;
            int[] newArray = new int[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        /// <summary>
        /// Removes by position. index must be within 0..Length-1 and the array must not be empty.
        /// Any other index leaves no entry to drop, so all n entries are written into the n-1
        /// slots.
        /// </summary>
        public static int[] RemoveElementByIndex(int[] array, int index)
        {
            int[] newArray = new int[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (i != index)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static string[] RemoveElementByIndex(string[] array, int index)
        {
            string[] newArray = new string[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (i != index)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        /// <summary>
        /// Only the outer array shrinks. The remaining inner arrays are the same instances as
        /// before.
        /// </summary>
        public static int[][] RemoveElementByIndex(int[][] array, int index)
        {
            int[][] newArray = new int[array.Length - 1][];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (i != index)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static Prop[] RemoveElementByIndex(Prop[] array, int index)
        {
            Prop[] newArray = new Prop[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (i != index)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static Prop[] RemoveElement(Prop[] array, Prop element)
        {
            if (!ArrayContains(array, element))
                return array;
            Prop[] newArray = new Prop[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static NonResetZone[] RemoveElement(NonResetZone[] array, NonResetZone element)
        {
            if (!Array.Exists(array, e => e == element))
                return array;
            NonResetZone[] newArray = new NonResetZone[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static PuzzleCamAnchor[] RemoveElement(PuzzleCamAnchor[] array, PuzzleCamAnchor element)
        {
            if (!ArrayContains(array, element))
                return array;
            PuzzleCamAnchor[] newArray = new PuzzleCamAnchor[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        /// <summary>
        /// Despite the parameter name, the int is a position to drop, as in RemoveElementByIndex,
        /// and not a value to search for.
        /// </summary>
        public static string[] RemoveElement(string[] array, int element)
        {
            string[] newArray = new string[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (i != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static string[] RemoveElement(string[] array, string element)
        {
            if (!ArrayContains(array, element))
                return array;
            string[] newArray = new string[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static Portal[] RemoveElement(Portal[] array, Portal element)
        {
            if (!ArrayContains(array, element))
                return array;
            Portal[] newArray = new Portal[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static DoorPortal[] RemoveElement(DoorPortal[] array, DoorPortal element)
        {
            if (!ArrayContains(array, element))
                return array;
            DoorPortal[] newArray = new DoorPortal[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static VerticalPortal[] RemoveElement(VerticalPortal[] array, VerticalPortal element)
        {
            if (!ArrayContains(array, element))
                return array;
            VerticalPortal[] newArray = new VerticalPortal[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static Sign[] RemoveElement(Sign[] array, Sign element)
        {
            if (!ArrayContains(array, element))
                return array;
            Sign[] newArray = new Sign[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static SignFiller[] RemoveElement(SignFiller[] array, SignFiller element)
        {
            if (!ArrayContains(array, element))
                return array;
            SignFiller[] newArray = new SignFiller[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        /// <summary>
        /// Matches on the instance ID of each entry's gameObject, so every entry must be non-null.
        /// Entries are compared by the game object they sit on rather than by the component
        /// reference.
        /// </summary>
        public static DynamicObject[] RemoveElement(DynamicObject[] array, int instanceID)
        {
            if (!Array.Exists(array, e => e.gameObject.GetInstanceID() == instanceID))
                return array;
            DynamicObject[] newArray = new DynamicObject[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i].gameObject.GetInstanceID() != instanceID)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }


        public static DynamicObject[] RemoveElement(DynamicObject[] array, DynamicObject element)
        {
            if (!ArrayContains(array, element))
                return array;
            DynamicObject[] newArray = new DynamicObject[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] != element)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        /// <summary>
        /// Index-based like RemoveElementByIndex: the same range rule applies and nothing is
        /// searched.
        /// </summary>
        public static Vector3[] RemoveElement(Vector3[] array, int index)
        {
            Vector3[] newArray = new Vector3[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (i != index)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        public static Vector2[] RemoveElement(Vector2[] array, int index)
        {
            Vector2[] newArray = new Vector2[array.Length - 1];
            int cnt = 0;
            for (int i = 0; i < array.Length; ++i)
            {
                if (i != index)
                    newArray[cnt++] = array[i];
            }
            return newArray;
        }

        /// <summary>
        /// Compares squared distance against deadzone without squaring it, so deadzone is a squared
        /// threshold. For example, 0.01 accepts vectors less than 0.1 apart.
        /// </summary>
        public static bool ValuesAlmostEqual(Vector3 v1, Vector3 v2, float deadzone)
        {
            return Vector3.SqrMagnitude(v1 - v2) < deadzone;
        }

        /// <summary>
        /// Open interval around p2. With p2 = 2 and deadzone 0.5, p1 must be strictly between 1.5
        /// and 2.5, so 2.5 itself is rejected.
        /// </summary>
        public static bool ValuesAlmostEqual(float p1, float p2, float deadzone)
        {
            if (p1 > (p2 - deadzone) && p1 < (p2 + deadzone))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the index of the largest value, not the value itself. Strict &gt; keeps the
        /// first of equal maxima, so [3, 7, 7] gives 1. An empty array returns 0, which is also the
        /// index result for a one-element array.
        /// </summary>
        public static int MaxValue(float[] values)
        {
            int retVal = 0;
            int l = values.Length;
            if (l == 0) return 0;
            float max = values[0];
            for (int i = 1; i < l; ++i)
            {
                if (values[i] > max)
                {
                    max = values[i];
                    retVal = i;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Component-wise product sum, the same result as Vector3.Dot.
        /// </summary>
        public static float DotProduct(Vector3 v1, Vector3 v2)
        {
            return v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
        }

        /// <summary>
        /// Returns the largest value itself, unlike the float overload, which returns an index. An
        /// empty array throws on intArray[0].
        /// </summary>
        public static int MaxValue(int[] intArray)
        {
            int maxVal = intArray[0];
            for (int i = 1; i < intArray.Length; i++)
                if (intArray[i] > maxVal)
                    maxVal = intArray[i];

            return maxVal;
        }

        /// <summary>
        /// Mirror of MaxValue(int[]): returns the smallest value and needs at least one element.
        /// </summary>
        public static int MinValue(int[] intArray)
        {
            int minVal = intArray[0];
            for (int i = 1; i < intArray.Length; i++)
                if (intArray[i] < minVal)
                    minVal = intArray[i];

            return minVal;
        }

        /// <summary>
        /// Returns exactly 0 for zero input. Mathf.Sign returns 1 for zero, so the two are not
        /// interchangeable when the input can be 0.
        /// </summary>
        public static float Sign(float value)
        {
            if (value > 0.0f)
                return 1.0f;
            else if (value < 0.0f)
                return -1.0f;
            return 0.0f;
        }

    }
}
