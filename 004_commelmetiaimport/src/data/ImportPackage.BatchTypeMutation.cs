namespace com.melmetia.import.data;

    internal partial class ImportPackage{
        private partial record BatchTypeMutation{
            /// <summary>
            /// The batch's record for cxBatchs_onSave, with the uploaded CSV's key as its one attachment.
            /// </summary>
            internal BatchTypeMutation(BatchType batchType, int id)
                : this(id, batchType.BatchName, batchType.ImportType, batchType.Overwrite, new List<Attachment>{ new Attachment(0, batchType.RemotePath) }){
            }
        }
    }
