/*
 * Connects pattern templates (Complate objects) to the ObjectDesigner. It converts colors between
 * RGB and HSV, reads and writes a pattern's colors through its named variables, parses
 * design-preset XML into entries that pair the active complate name with a name-to-complate
 * lookup, and pushes exported compositor data to the designer. The shared static state is a
 * thumbnail-compositor table keyed by category-name hash, a default compositor hash, and a lazily
 * built category cache used for random patterns. Most methods that push data follow the same
 * order: create a compositor, call ExportData, hand the bytes to ObjectDesigner, call
 * UpdateTextures, then spin on IsProcessing with Simulator.Sleep(0).
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Metadata;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI
{
    public static class CompositorUtil
    {
        /// <summary>
        /// Returned whenever a preset string is empty, parses to no complates, or has no first
        /// active pattern. Its empty key makes GetPresetString stop before touching the null
        /// lookup, and GetNumPatterns and GetNumPatternsInPart return 0 for it because they check
        /// the lookup for null.
        /// </summary>
        public readonly static KeyValuePair<string, Dictionary<string, Complate>> kInvalidPresetEntry =
            new KeyValuePair<string, Dictionary<string, Complate>>(
            string.Empty, null);

        #region ColorShifter

        /// <summary>
        /// All HSV values here use the 0..1 range for each component, hue included, so hue 0.5
        /// means 180 degrees. The public Vector3 overloads wrap the private float versions.
        /// </summary>
        public static class ColorShifter
        {
            /// <summary>
            /// Recolors a set of channel colors so that the replaced channel becomes newColor,
            /// while every other channel keeps its HSV distance from the old color of that channel.
            /// Example: channel hues 0.1 and 0.3, replacing channel 0 with hue 0.5, gives offsets 0
            /// and 0.2, so the final hues are 0.5 and 0.7. channelBeingReplaced must be a valid
            /// index into channelColors.
            /// </summary>
            public static Vector3[] HsvShiftColor(Vector3[] channelColors, Vector3 newColor, int channelBeingReplaced)
            {
                Vector3 newHsvColor = ColorToHsv(newColor);
                Vector3 targetHsvColor = ColorToHsv(channelColors[channelBeingReplaced]);

                int count = channelColors.Length;

                Vector3[] channelOffsetHsvValues = new Vector3[count];

                for (int i = 0; i < count; i++)
                {
                    if (i == channelBeingReplaced)
                    {
                        // The replaced channel gets a zero offset, so its final color is newColor
                        // itself, after the clamp and round trip.
                        channelOffsetHsvValues[i] = Vector3.Zero;
                    }
                    else
                    {
                        // The offset is taken per component against the replaced channel's
                        // original HSV, so saturation and value relations are kept as well as hue.
                        channelOffsetHsvValues[i] = ColorToHsv(channelColors[i]) - targetHsvColor;
                    }
                }

                Vector3 maxValue = new Vector3(1.0f, 1.0f, 1.0f);

                Vector3[] finalColors = new Vector3[count];

                for (int i = 0; i < count; i++)
                {
                    // Hue is clamped here, not wrapped. Example: new hue 0.9 plus offset 0.2 gives
                    // 1.1, which is clamped to 1.0, and HSVtoColor maps 1.0 back to hue 0.
                    Vector3 finalHsvColor = Vector3.Clamp(newHsvColor + channelOffsetHsvValues[i], Vector3.Zero, maxValue);

                    finalColors[i] = HsvToColor(finalHsvColor);
                }

                return finalColors;
            }

            /// <summary>
            /// Moves every channel to newColor's hue and keeps each channel's own saturation. Value
            /// is copied only when newColor is near black or white, below 0.05 or above 0.95.
            /// Otherwise value is only pulled into the 0.3..0.7 band when needed. Example: a
            /// channel with V 0.1 and a new V of 0.5 becomes V 0.3.
            /// </summary>
            public static Vector3[] HsvSeedColor(Vector3[] channelColors, Vector3 newColor)
            {
                Vector3 newHsvColor = ColorToHsv(newColor);

                int count = channelColors.Length;

                Vector3[] outputColors = new Vector3[count];

                for (int i = 0; i < count; i++)
                {
                    Vector3 currentHsv = ColorToHsv(channelColors[i]);

                    currentHsv.x = newHsvColor.x;

                    // An extreme new value overrides every channel's value, so seeding with pure
                    // black or white gives uniformly dark or light channels.
                    if (newHsvColor.z < 0.05f || 0.95f < newHsvColor.z)
                    {
                        currentHsv.z = newHsvColor.z;
                    }
                    else
                    {
                        // The two bounds are checked in this order. A channel below 0.3 is lifted
                        // only if the new value is above 0.3, and a channel above 0.7 is lowered
                        // only if the new value is below 0.7. Channels inside the band keep their
                        // value.
                        if (currentHsv.z < 0.3f && newHsvColor.z > 0.3f)
                        {
                            currentHsv.z = 0.3f;
                        }
                        else if (currentHsv.z > 0.7f && newHsvColor.z < 0.7f)
                        {
                            currentHsv.z = 0.7f;
                        }
                    }

                    outputColors[i] = HsvToColor(currentHsv);
                }

                return outputColors;
            }

            /// <summary>
            /// Assumed to be between 0.0f - 1.0f
            /// </summary>
            public static Vector3 HsvToColor(Vector3 hsv)
            {
                Vector3 color = new Vector3();

                HSVtoColor(hsv.x, hsv.y, hsv.z, out color.x, out color.y, out color.z);

                return color;
            }

            public static Vector3 ColorToHsv(Vector3 color)
            {
                Vector3 hsv = new Vector3();

                ColorToHsv(color.x, color.y, color.z, out hsv.x, out hsv.y, out hsv.z);

                return hsv;
            }

            /// <summary>
            /// Standard sector-based HSV to RGB conversion. Hue is scaled to degrees and split into
            /// six 60-degree sectors. i selects the sector, and f is the fraction within it.
            /// Example: hue 0.0833 with s 1 and v 1 gives h 30, i 0 and f 0.5, so p is 0 and t is
            /// 0.5, and the result is (1, 0.5, 0).
            /// </summary>
            private static void HSVtoColor(float hue, float saturation, float value, out float red, out float green, out float blue)
            {
                double r = 0d;
                double g = 0d;
                double b = 0d;

                // The modulo maps hue 1.0 to 0 degrees, so i stays in 0..5 for hues in 0..1. For a
                // negative hue the modulo stays negative, no case matches, and r, g and b keep
                // their initial 0.
                double h = (hue * 360.0) % 360.0;
                double s = saturation;
                double v = value;

                // Zero saturation is a grey, so all three channels equal the value and hue is
                // ignored.
                if (s == 0d)
                {
                    r = v;
                    g = v;
                    b = v;
                }
                else
                {
                    double p, q, t, f;
                    int i;

                    double hi = h / 60d;
                    i = (int)Math.Floor(hi);
                    f = hi - i;

                    // p, q and t are the three intermediate levels used by the sectors. p is the
                    // floor of the color, q falls with f, and t rises with f.
                    p = v * (1d - s);
                    q = v * (1d - s * f);
                    t = v * (1d - s * (1d - f));

                    switch (i)
                    {
                        case 0:
                            r = v;
                            g = t;
                            b = p;
                            break;
                        case 1:
                            r = q;
                            g = v;
                            b = p;
                            break;
                        case 2:
                            r = p;
                            g = v;
                            b = t;
                            break;
                        case 3:
                            r = p;
                            g = q;
                            b = v;
                            break;
                        case 4:
                            r = t;
                            g = p;
                            b = v;
                            break;
                        case 5:
                            r = v;
                            g = p;
                            b = q;
                            break;
                    }
                }

                red = (float)r;
                green = (float)g;
                blue = (float)b;
            }

            /// <summary>
            /// RGB to HSV with hue returned in 0..1 rather than degrees. Value is the largest
            /// channel. Saturation is the chroma (max minus min) divided by that largest channel.
            /// Example: (1, 0.5, 0) gives chroma 1, s 1 and v 1, and red is the maximum, so h is
            /// 0.5 then 30 degrees, returned as 0.0833.
            /// </summary>
            private static void ColorToHsv(float red, float green, float blue, out float hue, out float saturation, out float value)
            {
                double h = 0d;
                double s = 0d;
                double v = 0d;

                double r = red;
                double g = green;
                double b = blue;

                double min, max;

                min = Math.Min(Math.Min(r, g), b);
                max = Math.Max(Math.Max(r, g), b);
                v = max;
                double colorC = max - min;
                // Black (max 0) and greys (chroma 0) have no defined hue, so both hue and
                // saturation are reported as 0 and the divisions below are avoided.
                if (max == 0 || colorC == 0)
                {
                    s = 0d;
                    h = 0d;
                }
                else
                {
                    s = colorC / max;
                    // The branch picks the dominant channel. The ties are checked red first, then
                    // green, so a color with equal red and green maxima uses the red formula.
                    if (r == max)
                    {
                        h = (g - b) / colorC;
                    }
                    else if (g == max)
                    {
                        h = 2d + (b - r) / colorC;
                    }
                    else
                    {
                        h = 4d + (r - g) / colorC;
                    }

                }

                h *= 60d;

                // The red-dominant formula can go negative. Example: (1, 0, 0.5) gives -0.5, then
                // -30 degrees, then 330 after adding 360, so the returned hue is 0.9167.
                if (h < 0)
                {
                    h += 360d;
                }

                h = h / 360d;

                hue = (float)h;
                saturation = (float)s;
                value = (float)v;
            }
        }

        #endregion // ColorShifter

        #region Convert Colors
        /// <summary>
        /// Maps 0..255 byte channels to 0..1 floats and drops alpha.
        /// </summary>
        public static Vector3 ColorToVector3(Color c)
        {
            return new Vector3(c.Red / 255.0f, c.Green / 255.0f, c.Blue / 255.0f);
        }

        /// <summary>
        /// The cast truncates rather than rounds. For example, 0.5 becomes 127, so a round trip
        /// through ColorToVector3 can lose one step per channel. Values outside 0..1 are passed to
        /// Color unclamped.
        /// </summary>
        public static Color Vector3ToColor(Vector3 v)
        {
            return new Color((int)(v.x * 255.0f), (int)(v.y * 255.0f), (int)(v.z * 255.0f));
        }

        /// <summary>
        /// Reads the first three comma-terminated fields of a string such as the one
        /// Vector3ToColorString writes. For example, "0.2,0.4,0.6,1.0" gives (0.2, 0.4, 0.6). The
        /// third field needs a comma after it.
        /// </summary>
        public static Vector3 ColorStringToVector3(string szColor)
        {
            float[] colors = new float[3];
            int previousIndex = 0;
            for (int i = 0; i < 3; i++)
            {
                int newIndex = previousIndex;
                // When no further comma exists, IndexOf returns -1, so Substring gets a negative
                // length and throws. A plain "r,g,b" string therefore fails on the third field.
                previousIndex = szColor.IndexOf(',', newIndex);
                string szValue = szColor.Substring(newIndex, previousIndex - newIndex);
                // skip the comma
                previousIndex += 1;
                colors[i] = float.Parse(szValue);
            }

            return new Vector3(colors[0], colors[1], colors[2]);
        }

        /// <summary>
        /// Writes "x,y,z,1.0". The trailing alpha field is what lets ColorStringToVector3 find a
        /// comma after the third value. SetPatternColor builds the same format inline.
        /// </summary>
        public static string Vector3ToColorString(Vector3 vColor)
        {
            StringBuilder szColor = new StringBuilder();
            szColor.Append(vColor.x);
            szColor.Append(',');
            szColor.Append(vColor.y);
            szColor.Append(',');
            szColor.Append(vColor.z);
            szColor.Append(",1.0");
            return szColor.ToString();
        }
        #endregion

        #region ThumbnailTextures

        /// <summary>
        /// Maps the 64-bit hash of a category name to the hash of the thumbnail compositor
        /// registered for it with ObjectDesigner. The value equals the key when the category has
        /// its own swatch files, and equals mDefaultCompositor otherwise. It stays null until
        /// InitThumbnailCompositors runs.
        /// </summary>
        private static Dictionary<ulong, ulong> mThumbnailCompositors = null;
        /// <summary>
        /// Hash of the compositor used for categories without their own swatch documents. It is set
        /// by InitThumbnailCompositors.
        /// </summary>
        private static ulong mDefaultCompositor = 0;

        /// <summary>
        /// Builds the small and large swatch compositors for a category from its "_swatch_64" and
        /// "_swatch_256" XML files and registers both with ObjectDesigner under the hash of the
        /// name. It returns 0 without touching the table when either file is missing. It needs
        /// mThumbnailCompositors to exist, and callers check ContainsKey first because Add throws
        /// on a duplicate key.
        /// </summary>
        private static ulong AddThumbnailCompositor(string filename)
        {
            XmlDocument sDoc = Simulator.LoadXML(filename + "_swatch_64");
            XmlDocument lDoc = Simulator.LoadXML(filename + "_swatch_256");

            if (sDoc == null || lDoc == null)
                return 0;

            Complate complate = new Complate();

            complate["assetRoot"] = "X:";

            complate.Parse(sDoc);

            complate.Process();

            // A document that loads but yields no compositor throws, unlike a missing document,
            // which only returns 0.
            TextureCompositor compositor = complate.CreateTextureCompositor(null, null, 0);
            if (compositor == null)
            {
                throw new NullReferenceException("Error parsing PatternSwatch complate!");
            }

            byte[] smallData = compositor.ExportData(null, null, null);

            // A fresh Complate is used for the large swatch, so no variables parsed from the small
            // document carry over.
            complate = new Complate();

            complate["assetRoot"] = "X:";

            complate.Parse(lDoc);

            complate.Process();

            compositor = complate.CreateTextureCompositor(null, null, 0);
            if (compositor == null)
            {
                throw new NullReferenceException("Error parsing PatternSwatch complate!");
            }

            byte[] largeData = compositor.ExportData(null, null, null);

            // The returned hash is both the table key and the compositor id. This is why
            // GetPatternThumbnail can hash the category name and find this entry.
            ulong hash = ResourceUtils.HashString64(filename);

            mThumbnailCompositors.Add(hash, hash);

            ObjectDesigner.SetThumbnailCompositor(hash, smallData, largeData);

            return hash;
        }

        /// <summary>
        /// Initializes the hash for the thumbnail compositors.
        /// </summary>
        public static void InitThumbnailCompositors()
        {
            if (mThumbnailCompositors == null)
            {
                mThumbnailCompositors = new Dictionary<ulong, ulong>();
            }
            else
            {
                mThumbnailCompositors.Clear();
            }

            // "Miscellaneous" is tried first as the default. If its swatch files exist,
            // AddThumbnailCompositor has already put it in the table.
            mDefaultCompositor = AddThumbnailCompositor("Miscellaneous");

            // Fallback: a single "PatternSwatch" document supplies the same data for both the
            // small and large slots. Unlike the per-category path, a missing document here throws.
            if (mDefaultCompositor == 0)
            {
                XmlDocument xmlDoc = Simulator.LoadXML("PatternSwatch");

                if (xmlDoc == null)
                {
                    throw new NullReferenceException("Error parsing PatternSwatch complate!");
                }

                Complate complate = new Complate();

                complate["assetRoot"] = "X:";

                complate.Parse(xmlDoc);

                complate.Process();

                TextureCompositor compositor = complate.CreateTextureCompositor(null, null, 0);
                if (compositor == null)
                {
                    throw new NullReferenceException("Error parsing PatternSwatch complate!");
                }

                byte[] data = compositor.ExportData(null, null, null);

                ulong defaultPresetHash = ResourceUtils.HashString64("PatternSwatch");

                ObjectDesigner.SetThumbnailCompositor(defaultPresetHash, data, data);

                mDefaultCompositor = defaultPresetHash;

                // The "Miscellaneous" category is pointed at the fallback compositor so later
                // lookups for it find an entry instead of retrying its swatch files.
                mThumbnailCompositors.Add(ResourceUtils.HashString64("Miscellaneous"), defaultPresetHash);
            }
        }

        /// <summary>
        /// Does nothing while ObjectDesigner reports its shared compositors as valid. In that case
        /// mThumbnailCompositors may still be null, which is why the thumbnail methods check it
        /// again after calling this.
        /// </summary>
        public static void InitSharedCompositors()
        {
            if (!ObjectDesigner.AreSharedCompositorsValid())
            {
                // The thumbnail table is rebuilt before the preset swatch, so both are set up
                // together whenever the shared compositors are found invalid.
                InitThumbnailCompositors();

                XmlDocument xmlDoc = Simulator.LoadXML("PresetSwatch");

                if (xmlDoc == null)
                {
                    throw new NullReferenceException("Unable to load PresetSwatch complate!");
                }

                Complate complate = new Complate();

                complate["assetRoot"] = "X:";

                complate.Parse(xmlDoc);

                complate.Process();

                TextureCompositor compositor = complate.CreateTextureCompositor(null, null, 0);
                if (compositor == null)
                {
                    throw new NullReferenceException("Error parsing PresetSwatch complate!");
                }

                byte[] data = compositor.ExportData(null, null, null);

                ObjectDesigner.SetDesignPresetCompositor(data);
            }
        }

        /// <summary>
        /// Registers the hair preset swatch compositor when ObjectDesigner reports it invalid.
        /// Unlike InitSharedCompositors, a missing complate or a failed compositor is skipped
        /// silently and nothing is registered.
        /// </summary>
        public static void InitHairCompositors()
        {
            if (!ObjectDesigner.IsHairSwatchCompositorValid())
            {
                Complate complate = Complate.FromXml(ResourceKey.CreateXMLKey("HairPresetSwatch", 0));

                if (complate != null)
                {
                    complate.Process();

                    TextureCompositor compositor = complate.CreateTextureCompositor(null, null, 0);
                    if (compositor != null)
                    {
                        byte[] data = compositor.ExportData(null, null, null);

                        ObjectDesigner.SetHairSwatchCompositor(data);
                    }
                }
            }
        }

        /// <summary>
        /// Hashes the pattern name into the instance id that the ulong overload expects.
        /// </summary>
        public static uint GetPatternThumbnail(string category, string patternName, byte[] data)
        {
            ulong instanceID = ResourceUtils.HashString64(patternName);

            return GetPatternThumbnail(category, instanceID, data);
        }

        /// <summary>
        /// Resolves the category to a registered thumbnail compositor, loading its swatch files on
        /// first use, and asks ObjectDesigner for the pattern's thumbnail. data may be null when
        /// only the pattern id is known.
        /// </summary>
        public static uint GetPatternThumbnail(string category, ulong patternID, byte[] data)
        {
            // The table is built through InitSharedCompositors, or directly here when the shared
            // compositors are already valid and that call skips it.
            if (mThumbnailCompositors == null)
            {
                InitSharedCompositors();
            }
            if (mThumbnailCompositors == null)
            {
                InitThumbnailCompositors();
            }

            ulong categoryID = ResourceUtils.HashString64(category);

            ulong hash = 0;

            // A category seen before, with or without its own swatch files, is answered from the
            // table without loading XML again.
            if (mThumbnailCompositors.ContainsKey(categoryID))
            {
                hash = mThumbnailCompositors[categoryID];
            }
            else
            {
                hash = AddThumbnailCompositor(category);
            }

            // Hash 0 means the category has no swatch files. The default is cached under the
            // category hash so later calls skip the failed load. Example: an unknown category
            // "Foo" maps hash("Foo") to mDefaultCompositor on the first call.
            if (hash == 0)
            {
                hash = mDefaultCompositor;

                mThumbnailCompositors.Add(categoryID, hash);
            }

            return ObjectDesigner.GetPatternThumbnail(hash, patternID, data);
        }

        /// <summary>
        /// Turns a ColorInfo into a complate, uploads its pattern data under the complate's Name,
        /// waits for textures, and then creates a large thumbnail with the category's compositor.
        /// Nothing happens when no compositor can be created. The category resolution repeats the
        /// one in GetPatternThumbnail.
        /// </summary>
        public static void CreateLargePatternThumbnail(ColorInfo colorInfo)
        {
            if (mThumbnailCompositors == null)
            {
                InitSharedCompositors();
            }
            if (mThumbnailCompositors == null)
            {
                InitThumbnailCompositors();
            }

            Complate replacementComplate = ColorInfoToComplate(colorInfo);

            TextureCompositor compositor = replacementComplate.CreateTextureCompositor(null, null, 0);
            if (compositor != null)
            {
                byte[] patternData = compositor.ExportData(null, null, null);

                ObjectDesigner.SetNewPattern(replacementComplate.Name, patternData);

                ObjectDesigner.UpdateTextures();

                // If the object isn't a part, wait until the textures are visible
                while (ObjectDesigner.IsProcessing == true)
                {
                    Simulator.Sleep(0);
                }

                string patternCategory = replacementComplate.Category;

                ulong categoryID = ResourceUtils.HashString64(patternCategory);

                ulong hash = 0;

                if (mThumbnailCompositors.ContainsKey(categoryID))
                {
                    hash = mThumbnailCompositors[categoryID];
                }
                else
                {
                    hash = AddThumbnailCompositor(patternCategory);
                }

                if (hash == 0)
                {
                    hash = mDefaultCompositor;

                    mThumbnailCompositors.Add(categoryID, hash);
                }

                // The thumbnail is keyed by the complate's resource instance id, and the second
                // wait keeps the thumbnail job from overlapping whatever the caller does next.
                ObjectDesigner.CreateLargePatternThumbnail(hash, replacementComplate.Key.InstanceId, patternData);
                while (ObjectDesigner.IsProcessing == true)
                {
                    Simulator.Sleep(0);
                }
            }
        }
        #endregion

        #region Pattern Utils

        /// <summary>
        /// Uploads one pattern under the given variable name. UpdateTextures and the wait run even
        /// when no compositor was created, so the object is refreshed either way.
        /// </summary>
        public static void SetPattern(string patternVariableName, Complate pattern)
        {
            TextureCompositor compositor = pattern.CreateTextureCompositor(null, null, 0);
            if (compositor != null)
            {
                byte[] patternData = compositor.ExportData(null, null, null);
                ObjectDesigner.SetNewPattern(patternVariableName, patternData);
            }

            ObjectDesigner.UpdateTextures();

            // If the object isn't a part, wait until the textures are visible
            while (ObjectDesigner.IsProcessing == true)
            {
                Simulator.Sleep(0);
            }
        }

        /// <summary>
        /// Uploads every pattern first and then calls UpdateTextures and waits once, so the object
        /// is refreshed once for the whole batch rather than once per pattern.
        /// </summary>
        public static void SetPatterns(Dictionary<string, Complate> patterns)
        {
            foreach (string patternVariableName in patterns.Keys)
            {
                Complate pattern = patterns[patternVariableName];
                TextureCompositor compositor = pattern.CreateTextureCompositor(null, null, 0);
                if (compositor != null)
                {
                    byte[] patternData = compositor.ExportData(null, null, null);
                    ObjectDesigner.SetNewPattern(patternVariableName, patternData);
                }
            }

            ObjectDesigner.UpdateTextures();

            while (ObjectDesigner.IsProcessing == true)
            {
                Simulator.Sleep(0);
            }
        }

        /// <summary>
        /// A pattern counts as valid when it has a "Color 0" variable, a hue shift with its base
        /// hue at slot 0 or slot 1, or a "Color" variable found through GetValue. GetValue resolves
        /// index 0 with no background to "Color 1", then "Color", then "Color Bg".
        /// </summary>
        public static bool IsPatternValid(Complate pattern)
        {
            Dictionary<string, Complate.Variable> variableLookup = new Dictionary<string, Complate.Variable>();
            foreach (Complate.Variable variable in pattern.Variables)
            {
                variableLookup[variable.Name] = variable;
            }

            Complate.Variable dummy;
            // A "Color 0" variable alone means the pattern uses direct colors with a background
            // slot.
            if (variableLookup.TryGetValue("Color 0", out dummy))
            {
                return true;
            }

            // Slot 0 resolves through "H 0", "H" or "H Bg". If one of these exists but its
            // matching "Base H" does not, the pattern is rejected without trying slot 1.
            GetValue(variableLookup, out dummy, "H", 0, false);
            if (dummy != null)
            {
                GetValue(variableLookup, out dummy, "Base H", 0, false);
                if (dummy != null)
                {
                    return true;
                }
            }
            else
            {
                GetValue(variableLookup, out dummy, "H", 1, false);
                if (dummy != null)
                {
                    GetValue(variableLookup, out dummy, "Base H", 1, false);
                    if (dummy != null)
                    {
                        return true;
                    }
                }
                else
                {
                    GetValue(variableLookup, out dummy, "Color", 0, false);
                    if (dummy != null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes color into channel index in one of two ways. Patterns with a "Color n" variable
        /// get the RGB string directly. HSV-shift patterns get H, S and V set to the difference
        /// between the new color and the stored Base H/S/V. If any Base variable is missing, the
        /// method returns without changing anything.
        /// </summary>
        public static void SetPatternColor(Complate pattern, int index, Vector3 color)
        {
            Dictionary<string, Complate.Variable> variableLookup = new Dictionary<string, Complate.Variable>();
            foreach (Complate.Variable variable in pattern.Variables)
            {
                variableLookup[variable.Name] = variable;
            }

            Complate.Variable variable1;
            // "Base H Bg" or "Color 0" marks a pattern that has a background slot. Without one,
            // GetValue shifts Color indices up by one, so channel 0 maps to "Color 1".
            bool hasBG = variableLookup.TryGetValue("Base H Bg", out variable1) || variableLookup.TryGetValue("Color 0", out variable1);

            GetValue(variableLookup, out variable1, "Color", index, hasBG);
            if (variable1 != null)
            {
                // Uses the same "x,y,z,1.0" layout as Vector3ToColorString, and GetPatternColor
                // splits on these commas to read it back.
                StringBuilder sb = new StringBuilder();
                sb.Append(color.x);
                sb.Append(',');
                sb.Append(color.y);
                sb.Append(',');
                sb.Append(color.z);
                sb.Append(",1.0");
                string s = sb.ToString();

                variable1.Value = s;
                pattern.Process();

                return;
            }


            Vector3 basePixelColorHSV = new Vector3();
            GetValue(variableLookup, out variable1, "Base H", index, hasBG);
            if (variable1 == null)
                return;
            basePixelColorHSV.x = float.Parse(variable1.Value);

            GetValue(variableLookup, out variable1, "Base S", index, hasBG);
            if (variable1 == null)
                return;
            basePixelColorHSV.y = float.Parse(variable1.Value);

            GetValue(variableLookup, out variable1, "Base V", index, hasBG);
            if (variable1 == null)
                return;
            basePixelColorHSV.z = float.Parse(variable1.Value);

            // The shift is stored unwrapped and unclamped. Example: base hue 0.75 and a new color
            // of hue 0.25 store H as -0.5, which GetPatternColor wraps back to 0.25.
            Vector3 shift = ColorShifter.ColorToHsv(color) - basePixelColorHSV;

            GetValue(variableLookup, out variable1, "H", index, hasBG);
            if (variable1 != null)
                variable1.Value = shift.x.ToString();
            GetValue(variableLookup, out variable1, "S", index, hasBG);
            if (variable1 != null)
                variable1.Value = shift.y.ToString();
            GetValue(variableLookup, out variable1, "V", index, hasBG);
            if (variable1 != null)
                variable1.Value = shift.z.ToString();

            pattern.Process();
        }

        /// <summary>
        /// Reverses SetPatternColor. It reads an RGB "Color n" variable directly, or adds the H/S/V
        /// shift to Base H/S/V and converts to RGB. A missing Base or shift variable yields black
        /// (0,0,0), not an error.
        /// </summary>
        public static Vector3 GetPatternColor(Complate pattern, int index)
        {
            Dictionary<string, Complate.Variable> variableLookup = new Dictionary<string, Complate.Variable>();
            foreach (Complate.Variable variable in pattern.Variables)
            {
                variableLookup[variable.Name] = variable;
            }

            Complate.Variable variable1;
            bool hasBG = variableLookup.TryGetValue("Base H Bg", out variable1) || variableLookup.TryGetValue("Color 0", out variable1);

            GetValue(variableLookup, out variable1, "Color", index, hasBG);
            if (variable1 != null)
            {
                // Only the first three fields are read, so the trailing alpha written by
                // SetPatternColor is ignored.
                string[] values = variable1.Value.Split(new char[] { ',' });
                return new Vector3(float.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]));
            }

            Vector3 basePixelColorHSV = new Vector3();
            GetValue(variableLookup, out variable1, "Base H", index, hasBG);
            if (variable1 == null)
                return new Vector3(0, 0, 0);
            basePixelColorHSV.x = float.Parse(variable1.Value);

            GetValue(variableLookup, out variable1, "Base S", index, hasBG);
            if (variable1 == null)
                return new Vector3(0, 0, 0);
            basePixelColorHSV.y = float.Parse(variable1.Value);

            GetValue(variableLookup, out variable1, "Base V", index, hasBG);
            if (variable1 == null)
                return new Vector3(0, 0, 0);
            basePixelColorHSV.z = float.Parse(variable1.Value);

            Vector3 shift = new Vector3();
            GetValue(variableLookup, out variable1, "H", index, hasBG);
            if (variable1 == null)
                return new Vector3(0, 0, 0);
            shift.x = float.Parse(variable1.Value);

            GetValue(variableLookup, out variable1, "S", index, hasBG);
            if (variable1 == null)
                return new Vector3(0, 0, 0);
            shift.y = float.Parse(variable1.Value);

            GetValue(variableLookup, out variable1, "V", index, hasBG);
            if (variable1 == null)
                return new Vector3(0, 0, 0);
            shift.z = float.Parse(variable1.Value);

            // Hue wraps once in each direction while saturation and value are clamped. Example:
            // base hue 0.25 plus shift 0.9 gives 1.15, which wraps to 0.15. A sum beyond 2.0 or
            // below -1.0 stays out of range after the single wrap.
            Vector3 hsvColor = basePixelColorHSV + shift;

            if (hsvColor.x > 1.0f)
            {
                hsvColor.x -= 1.0f;
            }
            if (hsvColor.x < 0.0f)
            {
                hsvColor.x += 1.0f;
            }
            if (hsvColor.y > 1.0f)
            {
                hsvColor.y = 1.0f;
            }
            if (hsvColor.y < 0.0f)
            {
                hsvColor.y = 0.0f;
            }
            if (hsvColor.z > 1.0f)
            {
                hsvColor.z = 1.0f;
            }
            if (hsvColor.z < 0.0f)
            {
                hsvColor.z = 0.0f;
            }

            return ColorShifter.HsvToColor(hsvColor);
        }

        #endregion

        #region Preset Utils

        /// <summary>
        /// An object without a preset string yields kInvalidPresetEntry. No thumbnail is generated
        /// here.
        /// </summary>
        public static KeyValuePair<string, Dictionary<string, Complate>> GetPatternsFromObject(ObjectGuid obj)
        {
            string presetString = ObjectDesigner.GetObjectDesignPreset(obj);

            return CompositorUtil.GetPresetEntry(presetString, 0, false);
        }

        public static KeyValuePair<string, Dictionary<string, Complate>> GetPatternsFromCASPart(CASPart part)
        {
            return Responder.Instance.CASModel.GetDesignPresetEntry(part);
        }

        /// <summary>
        /// One less than the number of complates in the lookup, which excludes the complate stored
        /// under the entry's own key. A lookup with three complates gives 2.
        /// </summary>
        public static int GetNumPatterns(KeyValuePair<string, Dictionary<string, Complate>> preset)
        {
            if (preset.Value == null || preset.Value.Equals(""))
            { return 0; }

            return (preset.Value.Keys.Count - 1);
        }

        /// <summary>
        /// Counts the Pattern-type variables of the active complate, the one under the entry's key,
        /// that are enabled. It skips "Logo" and the three RGB/RGBA mask names. It returns 0 when
        /// the lookup is null or lacks the key.
        /// </summary>
        public static int GetNumPatternsInPart(KeyValuePair<string, Dictionary<string, Complate>> preset)
        {
            if (preset.Value == null)
            {
                return 0;
            }
            else
            {
                int numPatterns = 0;
                Dictionary<string, Complate> complateLookup = preset.Value;
                string activePatternName = preset.Key;
                Complate activeComplate = null;
                if (!complateLookup.TryGetValue(activePatternName, out activeComplate))
                {
                    return 0;
                }
                else
                {
                    foreach (Complate.Variable var in activeComplate.Variables)
                    {
                        if (var.Type == Complate.Variable.Types.Pattern)
                        {
                            string name = var.Name;
                            // The enabled attribute names another variable of the same complate.
                            // The pattern counts only if that variable's value parses as true. An
                            // empty attribute means the pattern is always counted, while an
                            // unparsable value means it is skipped.
                            string enabled = var[Complate.kEnabledAttribute];
                            if (enabled != string.Empty)
                            {
                                enabled = activeComplate[enabled];
                                bool boolEnabled = false;

                                if (!bool.TryParse(enabled, out boolEnabled) || boolEnabled == false)
                                    continue;
                            }

                            if (name != "Logo" && name != "CasRgbMask" && name != "CasRgbaMask" && name != "ObjectRgbMask")
                            {
                                numPatterns++;
                            }
                        }
                    }
                }
                return numPatterns;
            }
        }

        /// <summary>
        /// Fetches the designer's preset by index and parses it. thumbnailIndex and
        /// generateThumbnail are passed through unchanged.
        /// </summary>
        public static KeyValuePair<string, Dictionary<string, Complate>> GetPresetEntry(uint index, uint thumbnailIndex, bool generateThumbnail)
        {
            string presetStr = ObjectDesigner.GetDesignPreset(index);
            return GetPresetEntry(presetStr, thumbnailIndex, generateThumbnail);
        }

        /// <summary>
        /// Expects the lookup to contain "Pattern A" and "Pattern B". A missing key throws. The
        /// empty category string goes through the same category lookup as any other name.
        /// </summary>
        public static void GetPresetThumbnails(KeyValuePair<string, Dictionary<string, Complate>> preset, ref uint thumbnailA, ref uint thumbnailB)
        {
            thumbnailA = CompositorUtil.GetPatternThumbnail(string.Empty, preset.Value["Pattern A"].Key.InstanceId, null);
            thumbnailB = CompositorUtil.GetPatternThumbnail(string.Empty, preset.Value["Pattern B"].Key.InstanceId, null);
        }

        /// <summary>
        /// Uses name + "_swatch" as the thumbnail hash name.
        /// </summary>
        public static uint GetPatternThumbnail(string name, Complate pattern, bool wait)
        {
            return GetPatternThumbnail(name, pattern, wait, name + "_swatch");
        }

        /// <summary>
        /// Uploads the pattern under name and returns the thumbnail for its exported data, hashed
        /// from hashName. When no compositor can be created, it falls back to the thumbnail for the
        /// pattern's resource instance id with no data. With wait false, the thumbnail is requested
        /// without waiting for the texture update.
        /// </summary>
        public static uint GetPatternThumbnail(string name, Complate pattern, bool wait, string hashName)
        {
            uint thumbHash = 0;

            TextureCompositor compositor = pattern.CreateTextureCompositor(null, null, 0);
            if (compositor != null)
            {
                byte[] patternData = compositor.ExportData(null, null, null);
                ObjectDesigner.SetNewPattern(name, patternData);

                ObjectDesigner.UpdateTextures();

                // If the object isn't a part, wait until the textures are visible
                while (wait && ObjectDesigner.IsProcessing == true)
                {
                    Simulator.Sleep(0);
                }

                // A null or empty hashName gets the same default as the three-argument overload.
                if (hashName == null || hashName.Length == 0)
                {
                    hashName = name + "_swatch";
                }
                thumbHash = GetPatternThumbnail(pattern.Category, hashName, patternData);
            }
            else
            {
                thumbHash = GetPatternThumbnail(pattern.Category, pattern.Key.InstanceId, null);
            }

            return thumbHash;
        }

        /// <summary>
        /// Makes part the designer's current CAS part and invalidates the large thumbnail of each
        /// of its user design presets. The loop stops at the first index that is not a user preset,
        /// so only the leading run of user presets is invalidated.
        /// </summary>
        public static void InvalidatePresetThumbnails(CASPart part)
        {
            ObjectDesigner.SetCASPart(part.Key);

            uint numPresets = ObjectDesigner.NumDesignPresets;

            for (uint i = 0; i < numPresets; i++)
            {
                if (ObjectDesigner.IsUserDesignPreset(i) == false)
                {
                    break;
                }

                uint presetID = CASUtils.PartDataGetPresetId(part.Key, i);

                // The key combines the part key, the preset id from CASUtils and the part's body
                // type and age/gender/species, always at large size.
                ThumbnailKey thumbKey = new ThumbnailKey(
                    part.Key,
                    (int)presetID,
                    (uint)part.BodyType,
                    (uint)part.AgeGenderSpecies,
                    ThumbnailSize.Large);

                ThumbnailManager.InvalidateThumbnail(thumbKey);
            }
        }

        /// <summary>
        /// Collects up to four channel colors, in byte form, using the same two ways of reading as
        /// GetPatternColor. A channel whose variables are missing is skipped rather than filled
        /// with black, so the array can be shorter than four and later colors move to lower
        /// indices.
        /// </summary>
        public static Color[] GetPatternColors(Complate pattern)
        {
            Dictionary<string, Complate.Variable> variableLookup = new Dictionary<string, Complate.Variable>();
            foreach (Complate.Variable variable in pattern.Variables)
            {
                variableLookup[variable.Name] = variable;
            }

            List<Color> colors = new List<Color>();

            Complate.Variable variable1;
            bool hasBG = variableLookup.TryGetValue("Base H Bg", out variable1) || variableLookup.TryGetValue("Color 0", out variable1);

            for (int i = 0; i < 4; i++)
            {
                GetValue(variableLookup, out variable1, "Color", i, hasBG);
                if (variable1 != null)
                {
                    string[] values = variable1.Value.Split(new char[] { ',' });
                    // The float channels are scaled by 255 and truncated. For example, 0.5 gives
                    // 127.
                    colors.Add(new Color((int)(255 * float.Parse(values[0])), (int)(255 * float.Parse(values[1])), (int)(255 * float.Parse(values[2]))));
                    continue;
                }

                Vector3 basePixelColorHSV = new Vector3();
                GetValue(variableLookup, out variable1, "Base H", i, hasBG);
                if (variable1 == null)
                    continue;
                basePixelColorHSV.x = float.Parse(variable1.Value);

                GetValue(variableLookup, out variable1, "Base S", i, hasBG);
                if (variable1 == null)
                    continue;
                basePixelColorHSV.y = float.Parse(variable1.Value);

                GetValue(variableLookup, out variable1, "Base V", i, hasBG);
                if (variable1 == null)
                    continue;
                basePixelColorHSV.z = float.Parse(variable1.Value);


                Vector3 shift = new Vector3();
                GetValue(variableLookup, out variable1, "H", i, hasBG);
                if (variable1 == null)
                    continue;
                shift.x = float.Parse(variable1.Value);

                GetValue(variableLookup, out variable1, "S", i, hasBG);
                if (variable1 == null)
                    continue;
                shift.y = float.Parse(variable1.Value);

                GetValue(variableLookup, out variable1, "V", i, hasBG);
                if (variable1 == null)
                    continue;
                shift.z = float.Parse(variable1.Value);


                Vector3 hsvColor = basePixelColorHSV + shift;

                if (hsvColor.x > 1.0f)
                {
                    hsvColor.x -= 1.0f;
                }
                if (hsvColor.x < 0.0f)
                {
                    hsvColor.x += 1.0f;
                }
                if (hsvColor.y > 1.0f)
                {
                    hsvColor.y = 1.0f;
                }
                if (hsvColor.y < 0.0f)
                {
                    hsvColor.y = 0.0f;
                }
                if (hsvColor.z > 1.0f)
                {
                    hsvColor.z = 1.0f;
                }
                if (hsvColor.z < 0.0f)
                {
                    hsvColor.z = 0.0f;
                }

                Vector3 color = ColorShifter.HsvToColor(hsvColor);
                colors.Add(new Color((int)(color.x * 255), (int)(color.y * 255), (int)(color.z * 255)));
            }

            return colors.ToArray();
        }

        /// <summary>
        /// Resolves a logical variable name and slot to the variable that exists in the lookup,
        /// leaving var null when none does. Example: "H" at index 0 tries "H 0", then "H", then "H
        /// Bg". "Color" at index 0 without a background tries "Color 1", then "Color", then "Color
        /// Bg".
        /// </summary>
        private static void GetValue(Dictionary<string, Complate.Variable> vars, out Complate.Variable var, string name, int index, bool hasBG)
        {
            int actualIndex = index;
            // Only "Color" is shifted. Patterns without a background number their Color variables
            // from 1, while H, S, V and Base variables keep the caller's index.
            if (name == "Color" && !hasBG)
            {
                actualIndex = index + 1;
            }

            string fullName = name + " " + actualIndex.ToString();

            if (!vars.TryGetValue(fullName, out var))
            {
                // The bare name and the "Bg" form are tried only for slot 0, checked against the
                // unshifted index. Any other slot has just its numbered name.
                if (index == 0 && !vars.TryGetValue(name, out var))
                {
                    fullName = name + " Bg";
                    if (!vars.TryGetValue(fullName, out var))
                    {
                        var = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true whenever the designer yields a preset string for the object, and false only
        /// for null.
        /// </summary>
        public static bool CanObjectBeDesigned(ObjectGuid obj)
        {
            string presetStr = ObjectDesigner.GetObjectDesignPreset(obj);
            if (presetStr != null && presetStr.Length >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool CanBuildBuyItemBeDesigned(eDesignModeType type, Vector3 point)
        {
            string presetStr = ObjectDesigner.GetBuildBuyDesignPreset(type, point);
            if (presetStr != null && presetStr.Length >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Collapses scene pick types onto design modes. Fence and half-wall top share
        /// ModularFence, and wall, half-wall bottom and pool wall share Wall. Any pick type not
        /// listed returns None.
        /// </summary>
        public static eDesignModeType DesignModeTypeFromPickType(ScenePickObjectType pickType)
        {
            switch (pickType)
            {
            case ScenePickObjectType.Object:
                return eDesignModeType.Object;
            case ScenePickObjectType.Floor:
                return eDesignModeType.Floor;
            case ScenePickObjectType.HalfWallTop:
            case ScenePickObjectType.Fence:
                return eDesignModeType.ModularFence;
            case ScenePickObjectType.StiltedFoundation:
                return eDesignModeType.ModularStiltedFoundation;
            case ScenePickObjectType.ModularStairs:
                return eDesignModeType.ModularStair;
            case ScenePickObjectType.ModularRailings:
                return eDesignModeType.ModularRailing;
            case ScenePickObjectType.Wall:
            case ScenePickObjectType.HalfWallBottom:
            case ScenePickObjectType.PoolWall:
                return eDesignModeType.Wall;
            case ScenePickObjectType.FloorEdge:
                return eDesignModeType.FloorEdge;
            case ScenePickObjectType.Ceiling:
                return eDesignModeType.Ceiling;
            default:
                return eDesignModeType.None;
            }
        }

        /// <summary>
        /// Parses preset XML into an entry keyed by the current preset name with a lookup of every
        /// complate that ProcessPreset found. It processes up to four active patterns named by the
        /// preset's "pattern" children. When asked, it builds a designer thumbnail from the first
        /// two of them. It returns kInvalidPresetEntry unless the first active pattern resolves to
        /// a complate.
        /// </summary>
        public static KeyValuePair<string, Dictionary<string, Complate>> GetPresetEntry(string presetStr, uint thumbnailIndex, bool generateThumbnail)
        {
            if (presetStr == null || presetStr == string.Empty)
            {
                return kInvalidPresetEntry;
            }

            XmlDocument presetXml = new XmlDocument();
            presetXml.LoadXml(presetStr);

            Dictionary<string, Complate> complateLookup =
                        new Dictionary<string, Complate>();

            // ProcessPreset fills complateLookup and returns the name of the current preset, which
            // becomes the entry's key and selects the XML element read below.
            string currentPreset = Complate.ProcessPreset(presetXml, complateLookup);

            if (complateLookup.Count <= 0)
            {
                return kInvalidPresetEntry;
            }

            Complate[] activePatterns = new Complate[4];
            string[] activePatternNames = new string[4];
            for (int i = 0; i < 4; ++i)
            {
                activePatterns[i] = null;
            }

            int activeIndex = 0;

            // Only the first child of the root element is examined. If its name attribute does not
            // match the current preset, no active patterns are collected and the method returns
            // kInvalidPresetEntry.
            XmlNode presets = presetXml.DocumentElement.FirstChild;

            if (presets != null)
            {
                if (presets is XmlElement)
                {
                    XmlElement ele = presets as XmlElement;
                    if (ele.HasAttribute(Complate.kNameAttribute) &&
                        ele.Attributes[Complate.kNameAttribute].Value == currentPreset)
                    {
                        for (XmlNode child = ele.FirstChild; child != null; child = child.NextSibling)
                        {
                            if (child is XmlElement)
                            {
                                ele = child as XmlElement;
                                if (ele.Name == "pattern")
                                {
                                    // The slot advances for every "pattern" element even when its
                                    // variable has no complate, so a missing name leaves a null
                                    // gap at that position rather than shifting later patterns
                                    // down.
                                    activePatternNames[activeIndex] = ele.Attributes["variable"].Value;

                                    if (complateLookup.ContainsKey(activePatternNames[activeIndex]))
                                    {
                                        activePatterns[activeIndex] = complateLookup[activePatternNames[activeIndex]];
                                    }

                                    activeIndex++;

                                    // Only the first four "pattern" elements are used, matching
                                    // the array size. Any further elements are ignored.
                                    if (activeIndex >= 4)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (Complate activePattern in activePatterns)
            {
                if( activePattern != null )
                {
                    activePattern.Process();
                }
            }

            // Only slot 0 decides validity. An entry is returned even if the later slots are null.
            if (activePatterns[0] != null)
            {
                // dataB stays null when there is no second pattern, and the call blocks until the
                // designer finishes the thumbnail.
                if (generateThumbnail)
                {
                    TextureCompositor compositorA = activePatterns[0].CreateTextureCompositor(null, null, 0);
                    byte[] dataA = compositorA.ExportData(null, null, null);
                    byte[] dataB = null;
                    if (activePatterns[1] != null)
                    {
                        TextureCompositor compositorB = activePatterns[1].CreateTextureCompositor(null, null, 0);
                        dataB = compositorB.ExportData(null, null, null);
                    }

                    ObjectDesigner.CreateDesignPresetThumbnail(thumbnailIndex, dataA, dataB);

                    // If the thumbnail has to be generated, wait for it to finish
                    while (ObjectDesigner.IsProcessing == true)
                    {
                        Simulator.Sleep(0);
                    }
                }

                return new KeyValuePair<string, Dictionary<string, Complate>>(currentPreset, complateLookup);
            }

            return kInvalidPresetEntry;
        }

        /// <summary>
        /// Serializes the active complate, together with the rest of the lookup, back into preset
        /// XML under a "&lt;preset /&gt;" root, with references converted to resource keys. It
        /// returns an empty string when the key is empty or missing from the lookup.
        /// </summary>
        public static string GetPresetString(KeyValuePair<string, Dictionary<string, Complate>> preset)
        {
            string presetString = string.Empty;

            // The empty-key test comes first, so kInvalidPresetEntry returns an empty string
            // before its null lookup is used.
            if (preset.Key != string.Empty && preset.Value.ContainsKey(preset.Key))
            {
                Complate pattern = preset.Value[preset.Key];

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml("<preset />");
                pattern.AddToPreset(xmlDoc, preset.Value);
                Complate.ConvertPresetToResourceKeys(xmlDoc, null);

                presetString = xmlDoc.OuterXml;
            }

            return presetString;
        }

        /// <summary>
        /// Picks a random pattern from a category, clones it, randomizes its colors and processes
        /// it. On the first call, sAllComplates is filled with every category's pattern keys, and
        /// it is not refreshed afterwards. A category missing from that cache throws, while one
        /// whose key array is null returns null.
        /// </summary>
        public static Complate RandomComplate(string category)
        {
            ResourceKey newPatternKey;
            Complate retval = null;

            if (sAllComplates == null)
            {
                sAllComplates = new Dictionary<string, ResourceKey[]>();
                // This needs to fill the dictionary with all complates
                string[] allCategories = Pattern.GetPatternCategories();
                foreach (string currentCategory in allCategories)
                {
                    ResourceKey[] complateKeys = Pattern.GetPatternsForCategory(currentCategory);
                    sAllComplates[currentCategory] = complateKeys;
                }
            }

            ResourceKey[] categoryComplats = sAllComplates[category];
            int index;

            if (categoryComplats != null)
            {
                // NextDouble is below 1, so the index lies in 0 to Length - 1. For example, 5 keys
                // and 0.73 give index 3.
                index = (int)(categoryComplats.Length * RandomGen.NextDouble());
                newPatternKey = categoryComplats[index];

                // The loaded complate is cloned before colors are randomized, so the instance
                // returned by FromXml is left unmodified.
                retval = Complate.FromXml(newPatternKey).Clone() as Complate;

                Pattern.RandomizeColors(retval);

                retval.Process();
            }
            return retval;
        }

        /// <summary>
        /// The input pattern is cloned, so its own colors are left unchanged.
        /// </summary>
        public static Complate RandomColors(Complate pattern)
        {
            Complate retval = pattern.Clone() as Complate;

            Pattern.RandomizeColors(retval);

            retval.Process();

            return retval;
        }

        /// <summary>
        /// Copies the lookup with every complate cloned, so editing the copy leaves the source's
        /// complates untouched. The key string is shared. A null lookup, as in kInvalidPresetEntry,
        /// makes the loop throw.
        /// </summary>
        public static KeyValuePair<string, Dictionary<string, Complate>> CopyPreset(KeyValuePair<string, Dictionary<string, Complate>> sourcePreset)
        {
            KeyValuePair<string, Dictionary<string, Complate>> newPreset = new KeyValuePair<string, Dictionary<string, Complate>>(sourcePreset.Key, new Dictionary<string, Complate>());

            Dictionary<string, Complate> sourceComplates = sourcePreset.Value;
            foreach (string patternName in sourceComplates.Keys)
            {
                newPreset.Value.Add(patternName, sourceComplates[patternName].Clone() as Complate);
            }

            return newPreset;
        }

        /// <summary>
        /// Applies a parsed preset to the designer's current object. Each DrawFabric step of the
        /// active complate gets a "patternkey" attribute resolved from its "pattern" name, and then
        /// the pattern and object compositors are built and uploaded. If the key is not in the
        /// lookup, nothing happens.
        /// </summary>
        public static void ApplyPreset(KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
        {
            string activePatternName = presetEntry.Key;
            Dictionary<string, Complate> complateLookup =
                presetEntry.Value;

            Complate pattern = null;
            if (!complateLookup.TryGetValue(activePatternName, out pattern))
            {
                return;
            }

            foreach (Complate.TexturePart part in pattern.Parts)
            {
                foreach (Complate.TextureDestination destination in part.Destinations)
                {
                    foreach (Complate.TextureStep step in destination.Steps)
                    {
                        if (step[Complate.kTypeAttribute] == "DrawFabric")
                        {
                            string patternKey = step["pattern"];
                            // The "($daeFileName)" prefix is 14 characters long and is removed
                            // before the name is resolved. For example, "($daeFileName)Pattern A"
                            // becomes "Pattern A".
                            if (patternKey.StartsWith("($daeFileName)"))
                                patternKey = patternKey.Remove(0, 14);

                            ResourceKey key = ObjectDesigner.GetPatternKey(patternKey);
                            step["patternkey"] = key.ToString();
                        }
                    }
                }
            }
            // The pattern keys are written into the steps before the compositors are built, so
            // BuildObjectCompositors processes steps that already carry them.
            CompositorUtil.BuildInitialCompositors(pattern, complateLookup);
        }

        /// <summary>
        /// Fetches the designer preset at index uint.MaxValue and applies it. It does nothing when
        /// that preset string is null or empty.
        /// </summary>
        public static void SetupDefaultPreset()
        {
            string presetString = ObjectDesigner.GetDesignPreset(uint.MaxValue);

            if (presetString == null || presetString.Length == 0)
            {
                return;
            }

            XmlDocument presetXml = new XmlDocument();
            presetXml.LoadXml(presetString);

            Dictionary<string, Complate> complateLookup =
                        new Dictionary<string, Complate>();

            // Unlike GetPresetEntry, this applies the parsed lookup directly, with no check on
            // active patterns and no thumbnail.
            string currentPreset = Complate.ProcessPreset(presetXml, complateLookup);
            ApplyPreset(new KeyValuePair<string, Dictionary<string, Complate>>(
                currentPreset, complateLookup
                ));
        }
        #endregion

        #region Color Info

        /// <summary>
        /// Both conversions delegate to ColorInfo, and CreateLargePatternThumbnail uses the second
        /// one.
        /// </summary>
        public static ColorInfo ComplateToColorInfo(Complate complate)
        {
            return ColorInfo.ExtractColorInfo(complate);
        }

        public static Complate ColorInfoToComplate(ColorInfo colorInfo)
        {
            return ColorInfo.ApplyColorInfo(colorInfo);
        }

        #endregion

        #region Build

        /// <summary>
        /// Uploads every enabled pattern variable's complate under its variable name and waits. It
        /// then builds and uploads the object's diffuse and specular compositors, refreshes
        /// textures and waits again. A Pattern variable with no complate in the lookup throws.
        /// </summary>
        private static void BuildInitialCompositors(Complate objectComplate, Dictionary<string, Complate> complateLookup)
        {
            // Create all the pattern informers
            foreach (Complate.Variable variable in objectComplate.Variables)
            {
                if (variable.Type != Complate.Variable.Types.Pattern)
                    continue;

                string patternVariableName = variable.Name;
                
                // The same enabled rule as GetNumPatternsInPart applies. The attribute names
                // another variable whose value must parse as true, and an empty attribute means
                // the pattern is always used.
                string enabled = variable[Complate.kEnabledAttribute];
                if (enabled != string.Empty)
                {
                    enabled = objectComplate[enabled];
                    bool boolEnabled = false;

                    if (!bool.TryParse(enabled, out boolEnabled) || boolEnabled == false)
                        continue;
                }

                Complate pattern = complateLookup[patternVariableName];

                pattern.Process();

                TextureCompositor compositor = pattern.CreateTextureCompositor(null, null, 0);
                if (compositor != null)
                {
                    byte[] patternData = compositor.ExportData(null, null, null);
                    ObjectDesigner.SetNewPattern(patternVariableName, patternData);
                }
            }

            // Wait until the pattern is finished processing
            while (ObjectDesigner.IsProcessing == true)
            {
                Simulator.Sleep(0);
            }

            // Object compositors are built only after the pattern uploads have finished
            // processing.
            BuildObjectCompositors(objectComplate);

            ObjectDesigner.UpdateTextures();

            // Wait until the pattern is finished processing
            while (ObjectDesigner.IsProcessing == true)
            {
                Simulator.Sleep(0);
            }
        }

        /// <summary>
        /// Of all texture compositors the object complate creates, only those whose lowercased key
        /// ends in "diffusemap" or "specmap" are sent. They are registered as "diffusemap" and
        /// "specularmap", and any other maps are ignored. If several keys match, each is sent in
        /// turn in Hashtable enumeration order, which is unspecified.
        /// </summary>
        private static void BuildObjectCompositors(Complate objectComplate)
        {
            objectComplate.Process();

            Hashtable compositors = objectComplate.CreateTextureCompositors(0);
            foreach (DictionaryEntry map in compositors)
            {
                string key = (map.Key as string).ToLower();
                if (key.EndsWith("diffusemap"))
                {
                    TextureCompositor compositor = map.Value as TextureCompositor;
                    byte[] data = compositor.ExportData(null, null, null);
                    ObjectDesigner.SetNewCompositor("diffusemap", data);
                }
                else if (key.EndsWith("specmap"))
                {
                    TextureCompositor compositor = map.Value as TextureCompositor;
                    byte[] data = compositor.ExportData(null, null, null);
                    ObjectDesigner.SetNewCompositor("specularmap", data);
                }
            }
        }
        #endregion

        /// <summary>
        /// Category name to pattern resource keys. It is filled once, on the first RandomComplate
        /// call.
        /// </summary>
        private static Dictionary<string, ResourceKey[]> sAllComplates;

    }

}
