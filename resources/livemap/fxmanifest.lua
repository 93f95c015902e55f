fx_version 'cerulean'
game 'gta5'

description 'Live map feed'

client_script 'client/SOLVARIO.Fivem.Livemap.Client.net.dll'
server_script 'server/SOLVARIO.Fivem.Livemap.Server.net.dll'

files {
    'client/*.dll'
}
