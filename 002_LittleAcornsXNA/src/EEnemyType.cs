namespace LittleAcornsXNA
{
}
