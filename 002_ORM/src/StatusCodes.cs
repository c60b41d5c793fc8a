namespace SHIELD
{
    // Dashboard recommendation kinds; the dashboard maps subject = 1, topic = 2, career = 3.
    enum RecommendationType
    {
        newUser,
        subject,
        topic,
        career
    }

    // Result of updateMacAddress (server Status), kept in the metadata table's
    // ServerMacAddressUpdateStatus (-1 there = not asked yet).
    enum ServerMacAddressUpdateStatusCode
    {
        MacAddressNotFound,
        MacAddressUpdated,
        MacAddressUpdated_MacAddressNotFound
    }
}
