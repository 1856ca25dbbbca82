/*
 * Checks that MsmqBuilder sends strings and serializable objects to a queue and returns them first
 * in, first out, with MessageCount following each receive.
 */
using System;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class MsmqTests
    {
        /// <summary>
        /// Serializable so the object can be written to the queue and read back.
        /// </summary>
        [Serializable]
        public class Note
        {
            public int Id;
            public string Text;
        }

        [Fact]
        public void MessagesComeBackInOrderAndAreCounted()
        {
            // A fresh private queue name per run keeps leftover messages out.
            using (MsmqBuilder builder = new MsmqBuilder(@".\private$\util_tests_" + Guid.NewGuid().ToString("N")))
            {
                Assert.True(builder.SendMessage("第一条"));
                Assert.True(builder.SendMessage(new Note { Id = 7, Text = "第二条" }));
                Assert.Equal(2, builder.MessageCount);
                Assert.Equal("第一条", builder.ReceiveMessage());
                Assert.Equal(1, builder.MessageCount);
                Note note = Assert.IsType<Note>(builder.ReceiveMessage());
                Assert.Equal(7, note.Id);
                Assert.Equal("第二条", note.Text);
                Assert.Equal(0, builder.MessageCount);
                // An empty queue gives null rather than blocking.
                Assert.Null(builder.ReceiveMessage());
            }
            // The parameterless constructor uses its own queue, here round-tripping a boxed int.
            using (MsmqBuilder own = new MsmqBuilder())
            {
                Assert.True(own.SendMessage(42));
                Assert.Equal(42, own.ReceiveMessage());
            }
        }
    }
}
