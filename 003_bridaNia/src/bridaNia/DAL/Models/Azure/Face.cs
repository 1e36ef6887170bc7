/*
 * Mirrors a face-detection JSON response as nested classes. FaceResponseModel holds an id, a
 * FaceRectangle and FaceAttributes, which groups head pose, facial hair, emotion scores, blur,
 * exposure, noise, makeup, occlusion and hair. No JsonProperty attributes are used: Json.NET binds
 * each key to the property of the same name, so a property renamed to a different word no longer
 * receives its key. No property has an initializer, so any nested object or list missing from the
 * JSON is null.
 */
using System.Collections.Generic;

namespace bridaNia.DAL.Models.Azure
{
    public class FaceResponseModel
    {
        public string faceId { get; set; }
        public FaceRectangle faceRectangle { get; set; }
        public FaceAttributes faceAttributes { get; set; }
    }

    public class FaceRectangle
    {
        public int top { get; set; }
        public int left { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class HeadPose
    {
        public double pitch { get; set; }
        public double roll { get; set; }
        public double yaw { get; set; }
    }

    public class FacialHair
    {
        public double moustache { get; set; }
        public double beard { get; set; }
        public double sideburns { get; set; }
    }

    public class Emotion
    {
        public double anger { get; set; }
        public double contempt { get; set; }
        public double disgust { get; set; }
        public double fear { get; set; }
        public double happiness { get; set; }
        public double neutral { get; set; }
        public double sadness { get; set; }
        public double surprise { get; set; }
    }

    /// <summary>
    /// Blur, Exposure and Noise each pair a level label string with a numeric value, and the two
    /// are filled independently from their own keys.
    /// </summary>
    public class Blur
    {
        public string blurLevel { get; set; }
        public double value { get; set; }
    }

    public class Exposure
    {
        public string exposureLevel { get; set; }
        public double value { get; set; }
    }

    public class Noise
    {
        public string noiseLevel { get; set; }
        public double value { get; set; }
    }

    public class Makeup
    {
        public bool eyeMakeup { get; set; }
        public bool lipMakeup { get; set; }
    }

    public class Occlusion
    {
        public bool foreheadOccluded { get; set; }
        public bool eyeOccluded { get; set; }
        public bool mouthOccluded { get; set; }
    }

    public class HairColor
    {
        public string color { get; set; }
        public double confidence { get; set; }
    }

    public class Hair
    {
        public double bald { get; set; }
        public bool invisible { get; set; }
        /// <summary>
        /// One entry per colour with its confidence; null, not empty, when the key is absent.
        /// </summary>
        public List<HairColor> hairColor { get; set; }
    }

    public class FaceAttributes
    {
        public double smile { get; set; }
        public HeadPose headPose { get; set; }
        public string gender { get; set; }
        public double age { get; set; }
        public FacialHair facialHair { get; set; }
        public string glasses { get; set; }
        public Emotion emotion { get; set; }
        public Blur blur { get; set; }
        public Exposure exposure { get; set; }
        public Noise noise { get; set; }
        public Makeup makeup { get; set; }
        /// <summary>
        /// Elements are typed as object, so Json.NET fills them with its own JSON token objects
        /// rather than a specific class, and callers must inspect them as such.
        /// </summary>
        public List<object> accessories { get; set; }
        public Occlusion occlusion { get; set; }
        public Hair hair { get; set; }
    }

}
