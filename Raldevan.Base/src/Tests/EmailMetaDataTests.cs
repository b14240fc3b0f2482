/*
 * NUnit tests that fix how EmailMetaData.GetRecipientCount counts. A non-empty Recipients array is
 * counted on its own. Otherwise the lengths of To, Cc and Bcc are added together, and a null field
 * counts as zero. Each test builds one instance with an object initializer and checks a single
 * expected count.
 */
using System;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using NUnit.Framework;

namespace Raldevan.Base.Tests
{
    [TestFixture]
    public class EmailMetaDataTests
    {
        [Test]
        public void GetRecipientCount_AllFieldsNull_ReturnsZero()
        {
            // With every field null the expected result is 0, so a null field must count as empty
            // rather than make the call throw.
            var meta =
                new EmailMetaData
                {
                    Recipients = null,
                    To = null,
                    Cc = null,
                    Bcc = null
                };
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(0));
        }

        [Test]
        public void GetRecipientCount_RecipientsPopulated_ReturnsRecipientsLength()
        {
            // To and Cc hold two addresses between them, so the expected 3 can only come from the
            // three Recipients entries.
            var meta =
                new EmailMetaData
                {
                    Recipients = new IRecipientMetaData[] { new RecipientMetaData(), new RecipientMetaData(), new RecipientMetaData() },
                    To = new[] { "a@test.com" },
                    Cc = new[] { "b@test.com" }
                };
            // Recipients takes precedence over To/Cc/Bcc
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(3));
        }

        [Test]
        public void GetRecipientCount_RecipientsEmpty_FallsBackToToCcBcc()
        {
            // Bcc is null here, so the expected 3 is To's two addresses plus Cc's one.
            var meta =
                new EmailMetaData
                {
                    Recipients = Array.Empty<IRecipientMetaData>(),
                    To = new[] { "a@test.com", "b@test.com" },
                    Cc = new[] { "c@test.com" },
                    Bcc = null
                };
            // Empty recipients falls through to To/Cc/Bcc
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(3));
        }

        [Test]
        public void GetRecipientCount_RecipientsNull_FallsBackToToCcBcc()
        {
            var meta =
                new EmailMetaData
                {
                    Recipients = null,
                    To = new[] { "a@test.com" },    // 1
                    Cc = new[] { "b@test.com", "c@test.com" },    // +2 = 3
                    Bcc = new[] { "d@test.com" }    // +1 = 4
                };
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(4));
        }

        [Test]
        public void GetRecipientCount_OnlyToPopulated_ReturnsToCount()
        {
            // Recipients is left at its default here, and the expected 2 comes from To alone.
            var meta =
                new EmailMetaData
                {
                    To = new[] { "a@test.com", "b@test.com" },
                    Cc = null,
                    Bcc = null
                };
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(2));
        }

        [Test]
        public void GetRecipientCount_OnlyCcPopulated_ReturnsCcCount()
        {
            var meta =
                new EmailMetaData
                {
                    To = null,
                    Cc = new[] { "a@test.com" },
                    Bcc = null
                };
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(1));
        }

        [Test]
        public void GetRecipientCount_OnlyBccPopulated_ReturnsBccCount()
        {
            // Bcc goes into the sum like To and Cc, so these three addresses make the whole count.
            var meta =
                new EmailMetaData
                {
                    To = null,
                    Cc = null,
                    Bcc = new[] { "a@test.com", "b@test.com", "c@test.com" }
                };
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(3));
        }

        [Test]
        public void GetRecipientCount_SingleRecipient_ReturnsOne()
        {
            // Only Recipients is set, and it holds one entry. The count is the number of entries,
            // whatever DisplayName they carry.
            var meta =
                new EmailMetaData
                {
                    Recipients = new IRecipientMetaData[] { new RecipientMetaData { DisplayName = "User" } }
                };
            Assert.That(meta.GetRecipientCount(), Is.EqualTo(1));
        }
    }
}
