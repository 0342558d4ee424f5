/*
 * Checks the helpers beneath the instruction code: text lookup with placeholders, decoding packed
 * instruction keys into prompt lists, spelling road numbers, formatting screen distances, and
 * measuring along a polyline of points.
 */
using bambino.common.repository;
using bambino.common.util;
using Xunit;

namespace bambino.tests
{
	public class UtilTests
	{
		[Fact]
		public void textsFillTheirPlaceholdersAndMissingKeysReadEmpty()
		{
			// Text 415 carries distance, current street and next street placeholders; replacing
			// the next street with null leaves it empty.
			Assert.Equal("In 300 m, turn left from Oak Street onto ", Translator.replaceText(
				Translator.getText(415, "<distance>", "300 m").Replace("<current street>", "Oak Street"), "<next street>", null));
			Assert.Equal("Route 66", Translator.getText(TextIndexes.INSTRUCTION_ROAD_PREFIX, "<target>", "66"));
			// Ordinals count from EXIT_FIRST, so offset 2 is "third"; unknown indexes 0 and 9999
			// read empty even when a replacement is given.
			Assert.Equal("third", Translator.getText(TextIndexes.EXIT_FIRST + 2));
			Assert.Equal("", Translator.getText(0));
			Assert.Equal("", Translator.getText(9999, "<distance>", "1 km"));
		}

		/// <summary>
		/// Each key ORs fields at bits 0, 4, 8 and 16 with bit 20 or 21 and a part in the top byte,
		/// and the expected array is the prompt sequence. The same fields with bit 21 instead of 20
		/// read TURN_RIGHT rather than EXIT_RIGHT. A key holding only bit 20 decodes to null.
		/// </summary>
		[Theory]
		// car, normal junction, normal roads, left, in 300 m
		[InlineData((1 << 20) | 1 | (1 << 4) | (2 << 16) | 0x02000000, new[] { SoundIndexes.IN_300_METERS, SoundIndexes.TURN_LEFT })]
		// car leaving a highway to the right, bifurcation to the left, T-junction to the right
		[InlineData((1 << 20) | 1 | (3 << 4) | (3 << 16), new[] { SoundIndexes.EXIT_RIGHT })]
		[InlineData((1 << 20) | 3 | (1 << 4) | (2 << 16), new[] { SoundIndexes.BEAR_LEFT })]
		[InlineData((1 << 20) | 4 | (1 << 4) | (3 << 16) | 0x01000000, new[] { SoundIndexes.PREPARE_TO, SoundIndexes.AT_END_OF_ROAD, SoundIndexes.TURN_RIGHT })]
		// car roundabout, third exit, in 1 km
		[InlineData((1 << 20) | 2 | (1 << 4) | (3 << 8) | 0x03000000, new[] { SoundIndexes.IN_1_KILOMETER, SoundIndexes.ROUNDABOUT, SoundIndexes.EXIT_FIRST + 2 })]
		// destination on the right now, on the left in half a mile, ahead now
		[InlineData((1 << 20) | 5 | (1 << 4) | 0x20000000, new[] { SoundIndexes.DESTINATION_REACHED, SoundIndexes.ON_THE_RIGHT })]
		[InlineData((1 << 20) | 5 | (1 << 4) | 0x06000000 | 0x40000000, new[] { SoundIndexes.IN_HALF_MILE, SoundIndexes.DESTINATION_IS, SoundIndexes.ON_THE_LEFT })]
		[InlineData((1 << 20) | 5 | (1 << 4) | 0x30000000, new[] { SoundIndexes.DESTINATION_REACHED, SoundIndexes.AHEAD })]
		// pedestrian: a turn whatever the road, a roundabout by its direction
		[InlineData((1 << 21) | 1 | (3 << 4) | (3 << 16), new[] { SoundIndexes.TURN_RIGHT })]
		[InlineData((1 << 21) | 2 | (1 << 4) | (1 << 16), new[] { SoundIndexes.ROUNDABOUT, SoundIndexes.GO_STRAIGHT })]
		// composite: the short form after "then"; a key that says nothing
		[InlineData((1 << 20) | 1 | (1 << 4) | (5 << 16), new[] { SoundIndexes.LEFT })]
		[InlineData(1 << 20, null)]
		public void instructionKeysDecodeIntoPrompts(int key, int[] expected)
		{
			Assert.Equal(expected, SoundTranslator.getInstructions(key));
		}

		[Fact]
		public void roadNumbersAreSpelledAndOtherNamesAreNot()
		{
			int a = SoundIndexes.LETTER_A, d = SoundIndexes.DIGIT_0;
			// Letters and digits are spelled one by one. The hyphen in I-95 is dropped and the
			// lowercase b reads as LETTER_A + 1. A plain street name, four letters before a digit,
			// or a number followed by a word gives null.
			Assert.Equal(new[] { a, d + 9 }, SoundTranslator.getRoadNumber("A9"));
			Assert.Equal(new[] { a + 8, d + 9, d + 5 }, SoundTranslator.getRoadNumber("I-95"));
			Assert.Equal(new[] { d + 6, d + 6, a + 1 }, SoundTranslator.getRoadNumber("66b"));
			Assert.Null(SoundTranslator.getRoadNumber("Main Street"));
			Assert.Null(SoundTranslator.getRoadNumber("ABCD1"));
			Assert.Null(SoundTranslator.getRoadNumber("12 Main"));
			// NUM_OF_PROMPTS is one past the last prompt, and getSound returns -1 for it.
			Assert.Equal(-1, SoundTranslator.getSound(SoundIndexes.NUM_OF_PROMPTS));
		}

		/// <summary>
		/// Kilometers and miles keep one decimal, even 2.0 mi. A ',' separator replaces the point
		/// while '\0' keeps it, and 100 m shows as 330 ft.
		/// </summary>
		[Theory]
		[InlineData(true, 350, '\0', "350 m")]
		[InlineData(true, 1234, '\0', "1.2 km")]
		[InlineData(true, 1234, ',', "1,2 km")]
		[InlineData(false, 100, '\0', "330 ft")]
		[InlineData(false, 322, '\0', "0.2 mi")]
		[InlineData(false, 3218, '\0', "2.0 mi")]
		public void distancesForTheScreen(bool isMetric, int meters, char separator, string expected)
		{
			Assert.Equal(expected, GuiUtil.convertDistance(isMetric, meters, (sbyte)1, separator, false));
		}

		[Fact]
		public void polylineIndexAndAzimuth()
		{
			// The points form an L of two 100 m legs. Going forward, distanceOnPolyline gives the
			// index of the point ending the leg that holds the distance, or -1 past the 200 m end.
			// Azimuths are degrees clockwise from the +y axis, so (-10, 10) gives 315.
			int[] xs = { 0, 0, 100 }, ys = { 0, 100, 100 };
			Assert.Equal(1, GeomUtils.distanceOnPolyline(xs, ys, 3, 50, true));
			Assert.Equal(2, GeomUtils.distanceOnPolyline(xs, ys, 3, 150, true));
			Assert.Equal(1, GeomUtils.distanceOnPolyline(xs, ys, 3, 50, false));
			Assert.Equal(-1, GeomUtils.distanceOnPolyline(xs, ys, 3, 250, false));

			Assert.Equal(0, GeomUtils.calculateAzimuth(0, 0, 0, 10));
			Assert.Equal(90, GeomUtils.calculateAzimuth(0, 0, 10, 0));
			Assert.Equal(180, GeomUtils.calculateAzimuth(0, 0, 0, -10));
			Assert.Equal(315, GeomUtils.calculateAzimuth(0, 0, -10, 10));
		}

		[Fact]
		public void positionAlongALinkInBothDirections()
		{
			Segment seg = new Segment();
			seg.m_xPoints = new[] { 0, 0, 100 };
			seg.m_yPoints = new[] { 0, 100, 100 };
			seg.m_nPoints = 3;
			// Going forward, 150 m along the same L lands at (50, 100). Going backward, it counts
			// from (100, 100) and lands at (0, 50), and 200 m back reaches the start. 201 m
			// forward is beyond the link and gives null.
			Assert.Equal(new[] { 50, 100 }, TopologyUtil.getPositionFromLinkDistance(seg, true, 150));
			Assert.Equal(new[] { 0, 50 }, TopologyUtil.getPositionFromLinkDistance(seg, false, 150));
			Assert.Equal(new[] { 0, 0 }, TopologyUtil.getPositionFromLinkDistance(seg, false, 200));
			Assert.Null(TopologyUtil.getPositionFromLinkDistance(seg, true, 201));
		}
	}
}
