/*
 * Callback signature that passes a sender and a StringList of values.
 */
namespace was.droidtransfer.features.photos.data;

delegate void PhotosOperationHandler(object sender, StringList values);
