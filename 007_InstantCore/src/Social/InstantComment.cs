using InstantCore.Support;

using System;
using System.Collections.Generic;

namespace InstantCore.Social
{
    public class InstantComment
    {
        public int Oid { get; set; }

        public int ParentOid { get; set; }

        /// <summary>
        /// The owner
        /// </summary>
        public InstantUser Author { get; set; }

        /// <summary>
        /// Date and time of creation
        /// </summary>
        public DateTime Entry { get; set; }

        /// <summary>
        /// Text of citation
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// по аналогии со связями сущностей используется имя таблицы
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// тут в взимосвязанных таблицах используется первичный ключ
        /// </summary>
        public int RelatedId { get; set; }

        /// <summary>
        /// List of inserted comments
        /// </summary>
        public List<InstantComment> Replies { get; set; } = new List<InstantComment>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public InstantComment() { }

        /// <summary>
        /// Here is the main constructor
        /// </summary>
        /// <param name="cAuthor">The owner</param>
        /// <param name="csComment">Text of citation</param>
        public InstantComment(
            InstantUser cAuthor,
            string csComment)
        {
            Author = cAuthor;
            Comment = csComment;
        }

        /// <summary>
        /// Copies the comment: Author is rebuilt through the InstantUser copy constructor, but
        /// Replies is a new list holding the same reply objects, so editing a reply changes it in
        /// both copies.
        /// </summary>
        public InstantComment(InstantComment cComment)
        {
            Author = new InstantUser(cComment.Author);
            Comment = cComment.Comment;
            Entry = cComment.Entry;
            Oid = cComment.Oid;
            ParentOid = cComment.ParentOid;
            RelatedId = cComment.RelatedId;
            Replies = new List<InstantComment>(cComment.Replies);
            TableName = cComment.TableName;
        }

        /// <summary>
        /// Создание комментария на основе чата
        /// </summary>
        public static InstantComment CreateToSend(InstantUser cAuthor, string csComment) =>
            new InstantComment
            {
                Author = cAuthor,
                Comment = csComment,
                Oid = 0 - Math.Abs(Guid.NewGuid().GetHashCode())
            };

        /// <summary>
        /// Create from dynamic struct
        /// </summary>
        public static InstantComment Create(dynamic dynamicComment)
        {
            InstantComment rComment = null;

            try
            {
                // Any failure while reading the dynamic data, including in a nested reply, is
                // caught below and returns null for this whole comment.
                rComment = dynamicComment.ToObject<InstantComment>();

                if (rComment == null)
                    return null;

                // The received author is read from "Owner", not "Author", and overrides whatever
                // ToObject mapped.
                if (ObjSupp.HasProperty(dynamicComment, "Owner")
                        && dynamicComment.Owner != null)
                    rComment.Author = dynamicComment.Owner.ToObject<InstantUser>();

                if (ObjSupp.HasProperty(dynamicComment, nameof(Replies))
                    && dynamicComment.Replies != null)
                {
                    List<dynamic> listReplies = dynamicComment.Replies.ToObject<List<dynamic>>();

                    if (listReplies?.Count > 0)
                    {
                        // Replaces the replies ToObject mapped so that each is rebuilt through
                        // Create and gets its Owner mapped too.
                        rComment.Replies = new List<InstantComment>();

                        foreach (var reply in listReplies)
                        {
                            // A reply that fails to parse becomes a null entry in Replies rather
                            // than being skipped.
                            var tempComment = (InstantComment)Create(reply);
                            rComment?.Replies.Add(tempComment);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return rComment;
        }

        /// <summary>
        /// Create model for sending to server
        /// </summary>
        public object BuildModel() =>
            new
            {
                data = new
                {
                    Oid = (this.Oid <= 0 ? 0 : this.Oid)
                     ,
                    Comment
                     ,
                    ParentOid,
                    TableName,
                    RelatedId
                }
            };
    }
}
