/*
 * NUnit tests that query the SmartcardManager COM card manager directly for reader presence, card
 * presence and card type. The manager is created once in the fixture constructor rather than in
 * Setup, so every test reads CardReader from that one object. Tests assert opposite states in
 * pairs, so the results depend on the hardware present.
 */
using System.Runtime.InteropServices;
using NUnit.Framework;

namespace Wave.Preboot.tests
{
	[ComVisible(false), TestFixture]
	public class LowLevelCardManagerTest
	{	
		SmartcardManager.ICardManager cardmanager;
		public LowLevelCardManagerTest()
		{
			cardmanager = new SmartcardManager.CCardManagerClass();
		}


		[SetUp] public void Setup()
		{
		}

		[Test] public void ReaderAbsent()
		{
            SmartcardManager.ICardReader cardreader = cardmanager.CardReader;
			Assert.IsTrue(cardreader == null);
		}

		[Test] public void ReaderPresent()
		{
			SmartcardManager.ICardReader cardreader = cardmanager.CardReader;
			Assert.IsFalse(cardreader == null);
		}

		[Test] public void CardAbsent()
		{
			SmartcardManager.ICardReader cardreader = cardmanager.CardReader;
	
            // If no reader is present, CardReader is null here and the test fails with
            // NullReferenceException rather than an assertion.
            Assert.IsFalse(cardreader.IsCardInserted);			
		}

		[Test] public void CardPresent()
		{
            SmartcardManager.ICardReader cardreader = cardmanager.CardReader;
		    Assert.IsTrue(cardreader.IsCardInserted);
		}

		[Test] public void TorritixCardPresent()
		{
		    SmartcardManager.ICardReader cardreader = cardmanager.CardReader;
            Assert.IsTrue(cardreader.IsTorritixCard);
		}

		[Test] public void OtherCardPresent()
		{
		    SmartcardManager.ICardReader cardreader = cardmanager.CardReader;
		    // The test expects IsCardInserted to read false before PrebootCard is fetched and true
		    // afterwards; the fetched value itself is not used.
		    Assert.IsTrue(!cardreader.IsCardInserted);
            object pCard = cardreader.PrebootCard;
            Assert.IsTrue(!cardreader.IsTorritixCard);
		    Assert.IsTrue(cardreader.IsCardInserted); 
		}
	}
}
