namespace IxroRia.Classes.UI.MyBets
{
    using AndroidX.RecyclerView.Widget;

    /// <summary>
    /// Refreshes an adapter whenever its data changes.
    /// </summary>
    internal class DataChangeObserver : RecyclerView.AdapterDataObserver
    {
        private readonly RecyclerView.Adapter adapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataChangeObserver"/> class.
        /// </summary>
        /// <param name="adapter">The adapter argument.</param>
        public DataChangeObserver(RecyclerView.Adapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Notifies the adapter that its data set changed.
        /// </summary>
        public override void OnChanged()
        {
            base.OnChanged();

            // Each change to the observed data triggers a full rebind of this adapter, so item
            // animations and partial updates are lost; registering it on the same adapter it
            // refreshes would call back into this observer.
            this.adapter.NotifyDataSetChanged();
        }
    }
}
