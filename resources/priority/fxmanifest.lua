fx_version 'cerulean'
game 'gta5'

description 'Priority system'

client_script 'client/Solvario.Fivem.Priority.Client.net.dll'
server_script 'server/Solvario.Fivem.Priority.Server.net.dll'

files {
    'client/*.dll'
}
