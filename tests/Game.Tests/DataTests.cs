/*
 * Tests small data and helper types without a running match: the AnimDB binary format and its
 * rounding, the ways an AsyncRequest can end, MenuState's string form, a string helper, and
 * GameFonts' lookup of fonts and sizes by alphabet.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DataTests
{
	static AnimDB SampleDB()
	{
		var db = new AnimDB();
		// Timings and positions carry more digits than Round keeps, so rounding changes them.
		db.anims.Add(new AnimDB.AnimInfo { hash = 7, name = "dive_left", clipLength = 1.2345f, ballReleaseTime = 0.8765f, rootMotion = new[] { new Vector3(0.123f, 0, 1.456f) }, ballMotion = new Vector3[0] });
		db.contacts.Add(new AnimDB.ContactInfo { animIdx = 0, time = 0.41234f, position = new Vector3(-1.234f, 0.5678f, 0.1f), flags = 3, debugGoodCount = 9 });
		return db;
	}

	[Fact]
	public void AnimDBRoundTripsThroughItsBinaryFormatAndRoundsItsTimings()
	{
		var db = SampleDB();
		var ms = new MemoryStream();
		db.Serialize(new BinaryWriter(ms));
		Assert.Equal(ms.Length, db.SerializeDataLength());
		// The expected size: 4, then one anim record of 42 bytes (the 1 + 9 fits a length-prefixed
		// nine-letter name), then 4, a 24-byte contact and 16384 further bytes.
		Assert.Equal(4 + (4 + 1 + 9 + 4 + 4 + 4 + 12 + 4) + 4 + 24 + 16384, ms.Length);

		var back = new AnimDB();
		back.Deserialize(new BinaryReader(new MemoryStream(ms.ToArray())));
		Assert.Equal("dive_left", back.anims[0].name);
		Assert.Equal(db.anims[0].rootMotion[0], back.anims[0].rootMotion[0]);
		Assert.Equal(db.contacts[0].position, back.contacts[0].position);
		Assert.Equal(3, back.contacts[0].flags);
		// debugGoodCount was 9 when written but reads back 0, so it is not part of the stored
		// data.
		Assert.Equal(0, back.contacts[0].debugGoodCount);

		// Round keeps two decimals for clip lengths and positions (1.2345 to 1.23, 0.5678 to 0.57)
		// and three for contact times (0.41234 to 0.412).
		back.Round();
		Assert.Equal(1.23f, back.anims[0].clipLength, 5);
		Assert.Equal(new Vector3(0.12f, 0, 1.46f), back.anims[0].rootMotion[0]);
		Assert.Equal(0.412f, back.contacts[0].time, 5);
		Assert.Equal(new Vector3(-1.23f, 0.57f, 0.1f), back.contacts[0].position);
	}

	[Fact]
	public void AsyncRequestEndsOnceAndRejectOnlyMarksAnError()
	{
		var done = new AsyncRequest<string, int>();
		Assert.True(done.pending);
		done.Done("value");
		Assert.Equal("value", done.value);
		// Once Done has ended a request, every other ending throws and the value stays.
		Assert.Throws<InvalidOperationException>(() => done.Cancel());
		Assert.Throws<InvalidOperationException>(() => done.Failed(1));
		Assert.Throws<InvalidOperationException>(() => done.Reject(1));
		Assert.Equal("value", done.value);

		var cancelled = new AsyncRequest<string, int>("kept?");
		cancelled.Cancel();
		Assert.True(cancelled.canceled && cancelled.done);
		// Cancel drops the value given to the constructor.
		Assert.Null(cancelled.value);

		var failed = new AsyncRequest<string, int>("x");
		failed.Failed(5);
		Assert.True(failed.done && failed.hasError);
		Assert.Equal(5, failed.error);
		Assert.Null(failed.value);

		var rejected = new AsyncRequest<string, int>();
		// Reject may be called repeatedly and keeps the last error; the request is then neither
		// pending nor done, and Done can still end it.
		rejected.Reject(2);
		rejected.Reject(3);
		Assert.False(rejected.done);
		Assert.False(rejected.pending);
		Assert.Equal(3, rejected.error);
		rejected.Done("late");
		Assert.True(rejected.done);
	}

	[Fact]
	public void MenuStateParsesWhatToStringWritesAndDefaultsShortStrings()
	{
		// The last value the ScreenID enum defines.
		var from = (ScreenID)Enum.GetValues(typeof(ScreenID)).GetValue(Enum.GetValues(typeof(ScreenID)).Length - 1);
		var state = new MenuState(from, ScreenTransition.None, "tab=2");
		var back = MenuState.Parse(state.ToString());
		Assert.Equal(from, back.from);
		Assert.Equal(ScreenTransition.None, back.transitionFrom);
		Assert.Equal("tab=2", back.screenState);

		// A two-part string falls back to defaults: from becomes None though a valid name was
		// given, and screenState is empty.
		var shortOne = MenuState.Parse(from + "|None");
		Assert.Equal(ScreenID.None, shortOne.from);
		Assert.Equal(string.Empty, shortOne.screenState);
		// A screen name ScreenID lacks throws.
		Assert.Throws<ArgumentException>(() => MenuState.Parse("Nowhere|None|x"));
	}

	[Fact]
	public void GetUniqueCharactersKeepsFirstOccurrencesInOrder()
	{
		// Only the first of each repeated character stays, in order.
		Assert.Equal("ban", "banana".GetUniqueCharacters());
		Assert.Equal("", "".GetUniqueCharacters());
	}

	[Fact]
	public void GameFontsLookUpFontsAndSizesByTheLanguagesAlphabet()
	{
		var fonts = new GameFonts();
		Font latin = new Font(), cjk = new Font(), dyn = new Font();
		fonts.SetFont(FontAlphabet.Latin, latin);
		fonts.SetFont(FontAlphabet.Chinese, cjk);
		fonts.SetFont(FontAlphabet.Japanese, cjk);
		// The third argument true fills a separate dynamic-font slot for Latin.
		fonts.SetFont(FontAlphabet.Latin, dyn, true);

		Assert.Same(latin, fonts.GetFont(e_Languages.eL_German));
		Assert.Same(cjk, fonts.GetFont(e_Languages.eL_Chinese));
		Assert.Null(fonts.GetFont(e_Languages.eL_Russian));
		// The dynamic lookup returns null until the font itself is marked dynamic.
		Assert.Null(fonts.GetFont(e_Languages.eL_English, true));
		dyn.dynamic = true;
		Assert.Same(dyn, fonts.GetFont(e_Languages.eL_English, true));

		// Sets Korean's LARGE size to 40, which then also becomes its maximum; DYNAMIC has no
		// fixed size and gives -1.
		fonts.fonts.GetFontConfig(FontAlphabet.Korean).sizeChart.sizes.Find(s => s.sizeCategory == FontSizeCategory.LARGE).fontSize = 40;
		Assert.Equal(40, fonts.GetFontSize(e_Languages.eL_Korean, FontSizeCategory.LARGE));
		Assert.Equal(-1, fonts.GetFontSize(e_Languages.eL_Korean, FontSizeCategory.DYNAMIC));
		Assert.Equal(40, fonts.GetMaxFontSize(e_Languages.eL_Korean));
		Assert.Equal(GameFonts.FontSizing.DEFAULT_FONTSIZE, fonts.GetMaxFontSize(FontAlphabet.Latin));
		fonts.fonts.fonts.RemoveAll(c => c.alphabet == FontAlphabet.Cyrillic);
		// With Cyrillic's config removed, a size lookup falls back to DEFAULT_FONTSIZE.
		Assert.Equal(GameFonts.FontSizing.DEFAULT_FONTSIZE, fonts.GetFontSize(e_Languages.eL_Russian, FontSizeCategory.SMALL));

		var byFont = fonts.GetFontLanguages(true);
		// Languages are grouped per font, Japanese ahead of Chinese for the shared font; the Latin
		// alphabet covers 8 languages in both the plain and the dynamic slot.
		Assert.Equal(new[] { e_Languages.eL_Japanese, e_Languages.eL_Chinese }, byFont[cjk]);
		Assert.Equal(8, byFont[latin].Count);
		Assert.Equal(8, byFont[dyn].Count);
	}
}
