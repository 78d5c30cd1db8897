/*
 * Links an InstantObject, item or section, to the Dradarix it belongs to by snapshotting both into
 * wrappers that keep only ids, label, media and provider. A list of contexts becomes
 * OBJECT_BINDING commands, each with its context as the sole parameter. A single context can later
 * be turned back into a navigation command plus an InstantDescriptor, or, for items, into a
 * rebuilt InstantItem. Equality uses the object Oid and the Dradarix provider and Oid.
 */
using InstantCore.Features;
using System;
using System.Collections.Generic;



namespace InstantCore.Support
{
    public class InstantBindingContext
    {

        public InstantBindingContext()
        {

        }
        /// <summary>
        /// Both constructors keep only Provider, Oid and OwnerId of the Dradarix side, whether it
        /// comes from a full DradarixObj or from an InstantDescriptor.
        /// </summary>
        public InstantBindingContext(InstantObject @object, DradarixObj dradarix)
        {
            Object = new InstantObjectWrapper(@object);
            Dradarix = new DradarixWrapper(dradarix);
        }

        public InstantBindingContext(InstantObject @object, InstantDescriptor cDescriptor)
        {
            Object = new InstantObjectWrapper(@object);
            Dradarix = new DradarixWrapper(cDescriptor);
        }

        public InstantObjectWrapper Object { get; set; }
        public DradarixWrapper Dradarix { get; set; }

        /// <summary>
        /// Object compares by Oid alone, Dradarix by Provider and Oid; OwnerId and labels play no
        /// part. Both wrappers must be set, so a context from the parameterless constructor throws
        /// here.
        /// </summary>
        public bool Equals(InstantBindingContext context)
        {
            return this.Object.Equals(context.Object) && this.Dradarix.Equals(context.Dradarix);
        }
        /// <summary>
        /// Produces one command per context, in list order; an empty list yields an empty command
        /// list.
        /// </summary>
        public static List<InstantCommand> CreateCommands(List<InstantBindingContext> contexts)
        {
            List<InstantCommand> commands = new List<InstantCommand>();
            foreach(var context in contexts)
            {
                commands.Add(new InstantCommand
                {
                    Command = "OBJECT_BINDING",
                    Params = new List<object>()
                    {
                        context    
                    }
                });
            }
            return commands;
        }
        /// <summary>
        /// Picks GOTO_ITEM for InstantItem and GOTO_SECTION for InstantSection, with the object's
        /// Oid as the only parameter; for any other type the command name stays empty. The type
        /// test is exact, so a subclass of InstantItem also gets the empty name.
        /// </summary>
        public void ObtainExecutionCommand(out InstantDescriptor dradarix, out InstantCommand command)
        {
            string csCommand = "";
            if (Object.Type == typeof(InstantItem)) { csCommand = "GOTO_ITEM"; }
            if (Object.Type == typeof(InstantSection)) { csCommand = "GOTO_SECTION"; }
            command = new InstantCommand(csCommand, new List<object>()
                {
                    Object.Oid
                });
            dradarix = this.Dradarix.ToDescriptor();
        }
        /// <summary>
        /// Rebuilds only InstantItem, from the stored label, Oid and a new list of the stored
        /// media; returns null for sections and every other type. Medias must be non-null, which
        /// holds for wrappers built from an object.
        /// </summary>
        public InstantObject RecreateObject()
        {
            if(Object.Type == typeof(InstantItem))
            {
                var instantItem = new InstantItem(Object.Label)
                {
                    Oid = Object.Oid,
                    Medias = new List<InstantMedia>(Object.Medias)
                };
                return instantItem;
            }
            return null;
        }

        #region WRAPPERS
        public class InstantObjectWrapper
        {
            public InstantObjectWrapper()
            {

            }
            /// <summary>
            /// Captures the runtime type, so later type checks compare against the concrete class.
            /// </summary>
            public InstantObjectWrapper(InstantObject @object)
            {
                Oid = @object.Oid;
                Label = resolveLabel(@object);
                ThumbnailHyperlink = @object.Thumbnail?.HyperLink;
                Medias = resolveMedias(@object);
                Type = @object.GetType();
            }

            /// <summary>
            /// Copies the item through InstantItem's copy constructor before reading GetMedias;
            /// non-items and a null media result give an empty list, never null.
            /// </summary>
            private List<InstantMedia> resolveMedias(InstantObject @object)
            {
                List<InstantMedia> medias = new List<InstantMedia>();
                if (@object is InstantItem)
                {
                    InstantItem instantItem = new InstantItem(@object as InstantItem);
                    var itemMedias = instantItem.GetMedias();
                    if(itemMedias!= null)
                        medias = new List<InstantMedia>(itemMedias);
                }
                return medias;
            }

            /// <summary>
            /// Items use Label, sections Name, anything else an empty string.
            /// </summary>
            private string resolveLabel(InstantObject obj)
            {
                if (obj is InstantItem) return (obj as InstantItem).Label;
                if (obj is InstantSection) return (obj as InstantSection).Name;
                return string.Empty;
            }

            public int Oid { get; set; }

            public string Label { get; set; }

            public string ThumbnailHyperlink { get; set; }
            public List<InstantMedia> Medias { get; set; }
            public Type Type { get; set; }
            /// <summary>
            /// False for null, empty or whitespace-only links.
            /// </summary>
            public bool HasThumbnail()
            {
                return !string.IsNullOrEmpty(ThumbnailHyperlink) && !string.IsNullOrWhiteSpace(ThumbnailHyperlink);
            }

            /// <summary>
            /// Compares Oid only, so an item wrapper and a section wrapper with the same Oid count
            /// as equal.
            /// </summary>
            public bool Equals(InstantObjectWrapper objectWrapper)
            {
                return objectWrapper.Oid == Oid;
            }
        }

        public class DradarixWrapper
        {
            public DradarixWrapper()
            {

            }
            public DradarixWrapper(DradarixObj dradarix)
            {
                Provider = dradarix.Provider;
                Oid = dradarix.Oid;
                OwnerId = dradarix.OwnerId;
            }

            public DradarixWrapper(InstantDescriptor cDescriptor)
            {
                Provider = cDescriptor.Provider;
                Oid = cDescriptor.Oid;
                OwnerId = cDescriptor.OwnerId;
            }

            public InstantProvider Provider { get; set; }

            public int Oid { get; set; }

            public int OwnerId { get; set; }

            /// <summary>
            /// Calls Equals on this wrapper's Provider, so it must be non-null.
            /// </summary>
            public bool Equals(DradarixWrapper dradarixWrapper)
            {
                return Provider.Equals(dradarixWrapper.Provider) && dradarixWrapper.Oid == Oid;
            }

            /// <summary>
            /// The new descriptor gets only Oid, Provider and OwnerId; its other fields keep their
            /// defaults.
            /// </summary>
            public InstantDescriptor ToDescriptor()
            {
                return new InstantDescriptor()
                {
                    Oid = this.Oid,
                    Provider = this.Provider,
                    OwnerId = this.OwnerId
                };
            }
        }
        #endregion
    }
}
