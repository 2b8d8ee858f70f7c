using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Hud
{
	// What the HUD model hands over about one Sim: identity, mood, motives, buffs, celebrity and
	// occult state. A Sim that is not in the world (away on a trip, say) keeps only the
	// Uninstantiated members and the reason why.
	public class SimInfo
	{
		public ObjectGuid mGuid;

		public string mName;

		public CASAgeGenderFlags mAge;

		public bool mIsFemale;

		public bool mIsPet;

		public bool mIsFoal;

		public bool mIsEP11Bot;

		public bool mIsCurrent;

		public bool mIsUnselectableRoommate;

		public Zodiac mZodiac;

		public MoodID mMood;

		public int mMoodValue;

		public int mActualMoodFlavor;

		public Color mMoodBackColor;

		public Color mMoodFillColor;

		public Color mMoodSingleColor;

		// One entry per MotiveID, in that order.
		public MotiveInfo[] mMotives;

		public List<IBuff> mBuffs;

		public uint mCelebrityLevel;

		// Progress towards the next celebrity level, from 0 to 1.
		public float mCelebrityPointsProgress;

		public IOccultInfo OccultInfo { get; set; }

		public bool UninstantiatedButInHousehold { get; set; }

		public ulong UninstantiatedSimDescriptionId { get; set; }

		// Empty when the Sim is in the world.
		public string ReasonForNotBeingInstantiated { get; set; }
	}
}
