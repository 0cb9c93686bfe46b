/* Windows-un Desktop Window Manager kitabxanasının (dwmapi.dll) sadə əvəzi, Linux/Mono üçün.
   Kompozisiya söndürülmüş Windows kimi cavab verir: uğursuz HRESULT, heç nə yazılmır;
   KyForm onda pəncərənin öz Bounds ölçüsünü götürür. */
int DwmGetWindowAttribute(void *hwnd, int attr, void *value, int size)
{
    (void)hwnd; (void)attr; (void)value; (void)size;
    return (int)0x80263001; /* DWM_E_COMPOSITIONDISABLED */
}
