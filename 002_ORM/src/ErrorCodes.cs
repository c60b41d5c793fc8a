namespace SHIELD
{
    // Results of opening a media file: DecryptAndPlay.getError() (-12, -11, -2) and the open
    // worker's own results. The values are the ones Bridge (single-file mode) uses as literals
    // for the same messages.
    enum ExceptionCodes
    {
        ERR_INVALID_ARG = -12,              // "This file is not supported"
        ERR_INVALID_DEPS = -11,             // decrypter I/O or cipher failure: "try again"
        ERR_MEDIA_NOT_FOUND = -2,           // not a re-encrypted file: offer to clear its data
        ERR_FILE_DECRYPTION_FAILED = -2,    // no media record in the database: same offer
        ERR_MAC_ADDRESS_VERIFICATION = -1,  // file bound to another device
        ERR_CONNECTION_FAILED = -4          // importing a file failed with an exception
    }

    // Results of importing (re-encrypting) one file. SUCCESS is what
    // ConvertAndAdd.startReEncryption returns on success; the others are the import worker's own,
    // apart from 1 and from the decrypter's codes.
    enum DecErrorCodes
    {
        SUCCESS = 1,
        ERR_INVALID_SERVER_SETTINGS = -8,
        ERR_INVALID_RESPONSE = -5
    }
}
